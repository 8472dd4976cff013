/*
 * Helpers that build tasks, assignments and results of a fixed shape, store them and return them
 * so tests can compare ids and fields. Times are whole minutes past Start, so the caller sets
 * every ordering and values compare exactly after a round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pulse.Apps.Tasks.Data;
using SqlServer;

namespace Pulse.Apps.Tasks.Tests
{
    /// <summary>
    /// Opens stores on one SQL Server stand-in, shared by all tests; each test works in a project of its own.
    /// </summary>
    static class StandIn
    {
        /// <summary>
        /// Created once, when StandIn is first used: Tasks.sql is read from the test's working
        /// directory and port 0 takes a free port.
        /// </summary>
        static readonly TdsServer Server = new TdsServer("Tasks.sql", 0);
        /// <summary>
        /// Whole minutes survive the datetime round trip exactly: one minute is 600,000,000 ticks,
        /// sent as 18,000 three-hundredths of a second and read back as 600,000,000.
        /// </summary>
        public static readonly DateTime Start = new DateTime(2026, 12, 1, 9, 0, 0);

        public static TaskStore Open()
        {
            return new TaskStore(DatabaseFactory.Create("Server=127.0.0.1," + Server.Port + ";User ID=pulse;Password=pulse"));
        }

        public static Task Create(this TaskStore store, Guid projectId, string name, Task insertAfter)
        {
            var task = new Task(Guid.NewGuid(), projectId, name, "About " + name, CompletionOrder.InOrder, CompletionType.Manual, null, 0);
            store.Create(task, insertAfter);
            return task;
        }

        public static TaskAssignment Assign(this TaskStore store, Task task, Guid accountId, int minute)
        {
            // The third argument is a fresh random account; due and completed times start empty.
            var assignment = new TaskAssignment(Guid.NewGuid(), accountId, Guid.NewGuid(), AssignmentStatus.Assigned, Start.AddMinutes(minute), null, null);
            // The assignment is added to the task's Assignments before CreateAssignment is called,
            // as in the example program.
            task.Assignments.Add(assignment);
            store.CreateAssignment(assignment);
            return assignment;
        }

        public static TaskResult AddResult(this TaskStore store, Task task, Guid accountId, TaskResultCode code, int? percent, int minute)
        {
            var result = new TaskResult(Guid.NewGuid(), accountId, percent, code, Start.AddMinutes(minute), task.Id);
            store.CreateResult(task, result);
            return result;
        }

        public static string Names(this IEnumerable<Task> tasks)
        {
            // Joining names with single spaces lets tests assert an order as one string, such as
            // "D A B C E".
            return string.Join(" ", tasks.Select(t => t.Name));
        }
    }
}
