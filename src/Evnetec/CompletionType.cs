using System;

namespace Pulse.Apps.Tasks
{
    /// <summary>
    /// Enum to represents the completion type for an atomic task
    /// </summary>
    public enum CompletionType
    {
        /// <summary>
        /// Stored as its int value, so members must keep this order.
        /// </summary>
        Manual,

        View,

        Content
    }
}
