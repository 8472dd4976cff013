/*
 * Domain model of one assignment of a task to an account, with a typed AssignmentStatus.
 * CreateFrom copies a TaskAssignmentRow and casts Status without checking, but leaves Task null.
 * Task is set by TaskStore.GetAssignment or by adding the object to a task's Assignments, and
 * TaskStore needs it set before saving.
 */
using System;

namespace Pulse.Apps.Tasks
{
    public class TaskAssignment
    {
        public Task Task { get; set; }

        public Guid AssignedToAccount { get; set; }

        public Guid AssignedByAccount { get; set; }

        public AssignmentStatus Status { get; set; }

        public Guid Id { get; set; }

        public DateTime? DueUtc { get; set; }

        public DateTime? CompletedUtc { get; set; }

        public DateTime AssignedUtc { get; set; }

        public TaskAssignment()
        {
        }

        public TaskAssignment(Guid id, Guid assignedToAccount, Guid assignedByAccount, AssignmentStatus status, DateTime assignedUtc, DateTime? dueUtc, DateTime? completedUtc)
        {
            Id = id;
            AssignedToAccount = assignedToAccount;
            AssignedByAccount = assignedByAccount;
            Status = status;
            AssignedUtc = assignedUtc;
            CompletedUtc = completedUtc;
            DueUtc = dueUtc;
        }

        internal static TaskAssignment CreateFrom(Data.TaskAssignmentRow a)
        {
            return new TaskAssignment(a.Id, a.AssignedToAccount, a.AssignedByAccount, (AssignmentStatus)a.Status, a.AssignedUtc, a.DueUtc, a.CompletedUtc);
        }
    }
}
