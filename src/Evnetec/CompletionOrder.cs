using System;

namespace Pulse.Apps.Tasks
{
    /// <summary>
    /// Enum to represent the completion order of a composite task ('lesson')
    /// </summary>
    public enum CompletionOrder
    {
        /// <summary>
        /// Stored as its int value, so members must keep this order.
        /// </summary>
        Random,

        InOrder
    }
}
