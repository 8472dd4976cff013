using System;

namespace Pulse.Apps.Tasks
{
    /// <summary>
    /// Enum to represented task assignment status.
    /// </summary>
    public enum AssignmentStatus
    {
        /// <summary>
        /// Stored as its int value, so members must keep this order.
        /// </summary>
        Assigned,

        Accepted,

        Blocked,

        Rejected,

        Complete
    }
}
