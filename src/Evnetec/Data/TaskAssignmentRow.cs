/*
 * Plain data holder for one task assignment as it moves to and from the database. The fields
 * mirror the stored procedure parameters and columns, and the two optional dates are null when the
 * column is NULL.
 */
using System;

namespace Pulse.Apps.Tasks.Data
{
    public class TaskAssignmentRow
    {
        public TaskAssignmentRow()
        {
        }

        public TaskAssignmentRow(Guid id, Guid taskId, Guid assignedToAccount, Guid assignedByAccount, int status, DateTime?dueUtc, DateTime assignedUtc, DateTime?completedUtc)
        {
            Id = id;
            TaskId = taskId;
            AssignedUtc = assignedUtc;
            AssignedToAccount = assignedToAccount;
            AssignedByAccount = assignedByAccount;
            Status = status;
            DueUtc = dueUtc;
            CompletedUtc = completedUtc;
        }

        public Guid Id;
        public Guid TaskId;
        public Guid AssignedToAccount;
        public Guid AssignedByAccount;
        /// <summary>
        /// Holds the int code of an AssignmentStatus, cast without checking in both directions.
        /// </summary>
        public int Status;
        public DateTime? DueUtc;
        public DateTime? CompletedUtc;
        public DateTime AssignedUtc;
    }
}
