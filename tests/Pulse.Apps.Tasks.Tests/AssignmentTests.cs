using System;
using Xunit;

namespace Pulse.Apps.Tasks.Tests
{
    public class AssignmentTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own store and its own
        /// project id.
        /// </summary>
        TaskStore _store = StandIn.Open();
        Guid _project = Guid.NewGuid();

        [Fact]
        public void AssignmentsAreCreatedFoundUpdatedAndDeleted()
        {
            Task task = _store.Create(_project, "A", null);
            Task other = _store.Create(_project, "B", task);
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            TaskAssignment assignment = _store.Assign(task, first, 0);
            _store.Assign(task, second, 1);

            Task read = _store.GetTask(task.Id);
            // Assignments come back in assigned-time order: first at minute 0, then second at
            // minute 1.
            Assert.Equal(new[] { first, second }, new[] { read.Assignments[0].AssignedToAccount, read.Assignments[1].AssignedToAccount });
            Assert.Same(read, read.Assignments[0].Task);
            // An assignment looked up under a task it does not belong to gives null.
            Assert.Null(_store.GetAssignment(other, assignment.Id));

            TaskAssignment found = _store.GetAssignment(task, assignment.Id);
            Assert.Same(task, found.Task);
            found.Status = AssignmentStatus.Complete;
            found.DueUtc = StandIn.Start.AddDays(7);
            found.CompletedUtc = StandIn.Start.AddDays(2);
            _store.UpdateAssignment(found);

            TaskAssignment updated = _store.GetAssignment(task, assignment.Id);
            // Only Status, DueUtc and CompletedUtc were changed; the assigned time (Start, minute
            // 0) and the account must come back as they were stored.
            Assert.Equal(new object[] { AssignmentStatus.Complete, StandIn.Start.AddDays(7), StandIn.Start.AddDays(2), StandIn.Start, first },
                new object[] { updated.Status, updated.DueUtc, updated.CompletedUtc, updated.AssignedUtc, updated.AssignedToAccount });

            _store.DeleteAssignment(found);
            Assert.Null(_store.GetAssignment(task, assignment.Id));
            // Deleting one assignment leaves the task's second assignment in place.
            Assert.Single(_store.GetTask(task.Id).Assignments);
        }
    }
}
