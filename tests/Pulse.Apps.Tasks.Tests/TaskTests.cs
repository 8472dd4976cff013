using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Xunit;

namespace Pulse.Apps.Tasks.Tests
{
    public class TaskTests
    {
        TaskStore _store = StandIn.Open();
        Guid _project = Guid.NewGuid();

        [Fact]
        public void CreatePutsTasksRightAfterInsertAfterAndFirstForNull()
        {
            // Trace: A; C after A gives A C; B after A gives A B C; D with null goes first, giving
            // D A B C; E after C gives D A B C E.
            Task a = _store.Create(_project, "A", null);
            Task c = _store.Create(_project, "C", a);
            _store.Create(_project, "B", a);
            _store.Create(_project, "D", null);
            _store.Create(_project, "E", c);

            Assert.Equal("D A B C E", _store.ListTasksByProject(_project).Names());
        }

        [Fact]
        public void ListAfterTaskGivesOnlyTheTasksAfterIt()
        {
            Task a = _store.Create(_project, "A", null);
            Task b = _store.Create(_project, "B", a);
            _store.Create(_project, "C", b);
            _store.Create(Guid.NewGuid(), "Other", null);

            // Tasks after A, not A itself, and only from this project; with null the list starts
            // at the project's first task.
            Assert.Equal("B C", _store.ListTasksByProject(_project, a.Id).Names());
            Assert.Equal("A B C", _store.ListTasksByProject(_project, null).Names());
        }

        [Fact]
        public void GetTaskReadsItBackAndNullForUnknownId()
        {
            var fileId = Guid.NewGuid();
            // With a second task in the project, a GetTask that ignored the id could not pass.
            _store.Create(new Task(Guid.NewGuid(), _project, "Other", "x", CompletionOrder.Random, CompletionType.Manual, null, 0), null);
            var task = new Task(Guid.NewGuid(), _project, "Read", "Chapter one", CompletionOrder.InOrder, CompletionType.Content, fileId, 2);
            _store.Create(task, null);

            Task read = _store.GetTask(task.Id);
            // File id and indent must survive the round trip along with the other fields.
            Assert.Equal(new object[] { task.Id, _project, "Read", "Chapter one", CompletionOrder.InOrder, CompletionType.Content, fileId, 2 },
                new object[] { read.Id, read.ProjectId, read.Name, read.Description, read.CompletionOrder, read.CompletionType, read.FileId, read.Indent });
            Assert.Empty(read.Assignments);
            Assert.Null(_store.GetTask(Guid.NewGuid()));
        }

        [Fact]
        public void MoveTaskAfterPutsItRightAfterAndFirstForNull()
        {
            Task a = _store.Create(_project, "A", null);
            Task b = _store.Create(_project, "B", a);
            Task c = _store.Create(_project, "C", b);
            _store.Create(_project, "D", c);

            // Start A B C D; A moved after C gives B C A D; then C moved to the front gives C B A
            // D.
            _store.MoveTaskAfter(a, c);
            Assert.Equal("B C A D", _store.ListTasksByProject(_project).Names());
            _store.MoveTaskAfter(c, null);
            Assert.Equal("C B A D", _store.ListTasksByProject(_project).Names());
        }

        [Fact]
        public void UpdateTaskChangesItsFields()
        {
            Task task = _store.Create(_project, "Old", null);
            Task other = _store.Create(_project, "Other", task);
            var fileId = Guid.NewGuid();
            task.Name = "New";
            task.Description = "Changed";
            task.CompletionOrder = CompletionOrder.Random;
            task.CompletionType = CompletionType.View;
            task.FileId = fileId;
            task.Indent = 3;

            _store.UpdateTask(task);

            Task read = _store.GetTask(task.Id);
            Assert.Equal(new object[] { "New", "Changed", CompletionOrder.Random, CompletionType.View, fileId, 3 },
                new object[] { read.Name, read.Description, read.CompletionOrder, read.CompletionType, read.FileId, read.Indent });
            // The other task keeps its name, so the update changes only its own row.
            Assert.Equal("Other", _store.GetTask(other.Id).Name);
        }

        [Fact]
        public void DeleteRemovesTheTaskWithItsAssignmentsAndResults()
        {
            Task a = _store.Create(_project, "A", null);
            Task b = _store.Create(_project, "B", a);
            var account = Guid.NewGuid();
            TaskAssignment assignment = _store.Assign(a, account, 0);
            _store.Assign(b, account, 0);
            _store.AddResult(a, account, TaskResultCode.Passed, 100, 1);
            _store.AddResult(b, account, TaskResultCode.Passed, 100, 1);

            // Deleting A must also remove its assignment and result, while B keeps both of its
            // own.
            _store.Delete(a);

            Assert.Null(_store.GetTask(a.Id));
            Assert.Null(_store.GetAssignment(a, assignment.Id));
            Assert.Empty(_store.ListTaskResults(a));
            Assert.Equal("B", _store.ListTasksByProject(_project).Names());
            Assert.Single(_store.GetTask(b.Id).Assignments);
            Assert.Single(_store.ListTaskResults(b));
        }

        [Fact]
        public void TasksSqlIsTransactSql()
        {
            IList<ParseError> errors;
            // The false argument turns QUOTED_IDENTIFIER off for the parse; any syntax errors go
            // into the list and not into an exception.
            new TSql160Parser(false).Parse(new StringReader(File.ReadAllText("Tasks.sql")), out errors);

            Assert.Empty(errors);
        }
    }
}
