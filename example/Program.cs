// An example of a caller of Pulse.Apps.Tasks: dotnet run --project example -- [connection string]
using System;
using Pulse.Apps.Tasks.Data;

namespace Pulse.Apps.Tasks.Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            string connectionString = args.Length > 0 ? args[0] : "Server=127.0.0.1,1433;User ID=pulse;Password=pulse";
            var store = new TaskStore(DatabaseFactory.Create(connectionString));
            Guid projectId = Guid.NewGuid(), teacher = Guid.NewGuid(), student = Guid.NewGuid();
            DateTime now = DateTime.UtcNow.Date.AddHours(9);

            // Arguments run id, project, name, description, completion order, completion type,
            // file id (none here) and indent; the quiz is indented one level.
            var read = new Task(Guid.NewGuid(), projectId, "Read the chapter", "Chapter one", CompletionOrder.InOrder, CompletionType.View, null, 0);
            var quiz = new Task(Guid.NewGuid(), projectId, "Take the quiz", "Ten questions", CompletionOrder.InOrder, CompletionType.Content, null, 1);
            var essay = new Task(Guid.NewGuid(), projectId, "Write the essay", "One page", CompletionOrder.Random, CompletionType.Manual, null, 0);
            // Create puts a task right after its insertAfter, or first for null, so these give
            // read, quiz, essay; the move below turns that into read, essay, quiz, the order the
            // listing prints.
            store.Create(read, null);
            store.Create(quiz, read);
            store.Create(essay, quiz);
            store.MoveTaskAfter(essay, read);

            var assignment = new TaskAssignment(Guid.NewGuid(), student, teacher, AssignmentStatus.Assigned, now, now.AddDays(7), null);
            // The assignment joins the quiz's Assignments before it is stored, the same order the
            // tests' Assign helper uses.
            quiz.Assignments.Add(assignment);
            store.CreateAssignment(assignment);
            store.CreateResult(quiz, new TaskResult(Guid.NewGuid(), student, 70, TaskResultCode.Passed, now.AddHours(1), quiz.Id));
            store.CreateResult(quiz, new TaskResult(Guid.NewGuid(), student, 40, TaskResultCode.Failed, now.AddHours(2), quiz.Id));

            Console.WriteLine("Project " + projectId);
            foreach (Task task in store.ListTasksByProject(projectId))
            {
                Console.WriteLine("  " + task.Name + " (" + task.CompletionType + ")");
                foreach (TaskAssignment a in task.Assignments)
                    Console.WriteLine("    assigned to " + a.AssignedToAccount + ": " + a.Status + ", due " + a.DueUtc);
            }
            // The 70% pass at 10:00 is the best, since ResultTests ranks Passed above Failed; the
            // 40% fail at 11:00 is the last.
            Console.WriteLine("Best result:  " + describe(store.GetBestResult(quiz, student)));
            Console.WriteLine("Last result:  " + describe(store.GetLastResult(quiz, student)));
        }

        /// <summary>
        /// Expects a result: both lookups give null for an account with none, which cannot happen
        /// here because the student has two.
        /// </summary>
        static string describe(TaskResult result)
        {
            return result.Result + ", " + result.PercentComplete + "% at " + result.CreatedUtc;
        }
    }
}
