/*
 * Task-level API over IDatabase that translates between the domain types and the row types. Writes
 * build a fresh TaskRow, TaskAssignmentRow or TaskResultRow, casting enums to their int codes, and
 * reads turn rows back with the CreateFrom helpers. GetTask assembles a task together with its
 * assignments, and ListTasksByProject reuses it for every listed task. Assignment writes read the
 * task Id from assignment.Task, so that property must be set first.
 */
using System;
using System.Collections.Generic;
using Pulse.Apps.Tasks.Data;

namespace Pulse.Apps.Tasks
{
    public class TaskStore
    {
        IDatabase _database;

        public TaskStore(IDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// Inserts the task after insertAfter, or with a null position when insertAfter is null.
        /// The task's Assignments are not saved here.
        /// </summary>
        public void Create(Task task, Task insertAfter)
        {
            _database.CreateTask(new TaskRow(task.Id, task.ProjectId, task.Name, task.Description, (int)task.CompletionOrder, (int)task.CompletionType, task.FileId, task.Indent), insertAfter == null ? (Guid?)null : insertAfter.Id);
        }

        /// <summary>
        /// Makes two round trips: the task row, then its assignments, where Add sets each
        /// assignment's Task to the new object. When no row exists it returns null without the
        /// second query.
        /// </summary>
        public Task GetTask(Guid id)
        {
            TaskRow taskRow = _database.GetTask(id);
            Task task = Task.CreateFrom(taskRow);
            if (task == null)
                return null;

            List<TaskAssignmentRow> assignments = _database.ListAssignmentsByTask(task.Id);
            foreach(TaskAssignmentRow row in assignments)
            {
                task.Assignments.Add(TaskAssignment.CreateFrom(row));
            }

            return task;
        }

        /// <summary>
        /// Only the task Id is used; assignments are not deleted one by one here.
        /// </summary>
        public void Delete(Task task)
        {
            _database.DeleteTask(task.Id);
        }

        /// <summary>
        /// assignment.Task must be set, or a NullReferenceException is thrown. Creating the row
        /// does not add the assignment to the task's Assignments.
        /// </summary>
        public void CreateAssignment(TaskAssignment assignment)
        {
            _database.CreateAssignment(new TaskAssignmentRow(assignment.Id, assignment.Task.Id, assignment.AssignedToAccount, assignment.AssignedByAccount, (int)assignment.Status, assignment.DueUtc, assignment.AssignedUtc, assignment.CompletedUtc));
        }

        public void UpdateAssignment(TaskAssignment assignment)
        {
            _database.UpdateAssignment(new TaskAssignmentRow(assignment.Id, assignment.Task.Id, assignment.AssignedToAccount, assignment.AssignedByAccount, (int)assignment.Status, assignment.DueUtc, assignment.AssignedUtc, assignment.CompletedUtc));
        }

        public void DeleteAssignment(TaskAssignment assignment)
        {
            _database.DeleteAssignment(assignment.Id);
        }

        /// <summary>
        /// Each listed task is reloaded through GetTask, so n tasks cost 1 + 2n queries; for
        /// example, 3 tasks take 7 database calls.
        /// </summary>
        public List<Task> ListTasksByProject(Guid projectId, Guid? afterTaskId=null)
        {
            List<Task> list = new List<Task>();

            List<TaskRow> taskList = _database.ListTasksByProject(projectId, afterTaskId);
            foreach (TaskRow row in taskList)
            {
                list.Add(GetTask(row.Id));
            }

            return list;
        }

        /// <summary>
        /// Returns all accounts' results for the task in database order, and an empty list rather
        /// than null when there are none.
        /// </summary>
        public List<TaskResult> ListTaskResults(Task task)
        {
            List<TaskResult> list = new List<TaskResult>();

            List<TaskResultRow> resultList = _database.ListTaskResults(task.Id);
            foreach (TaskResultRow row in resultList)
            {
                list.Add(TaskResult.CreateFrom(row));
            }

            return list;
        }

        public List<TaskResult> ListResults(Task task, Guid accountId)
        {
            List<TaskResult> list = new List<TaskResult>();

            List<TaskResultRow> resultList = _database.ListTaskResults(task.Id, accountId);
            foreach (TaskResultRow row in resultList)
            {
                list.Add(TaskResult.CreateFrom(row));
            }

            return list;
        }
        
        /// <summary>
        /// A null after is passed on as a null position.
        /// </summary>
        public void MoveTaskAfter(Task task, Task after)
        {
            _database.MoveTask(task.Id, after == null ? (Guid?)null : after.Id);
        }
        
        /// <summary>
        /// Sends every stored field except position and assignments; position changes only through
        /// MoveTaskAfter.
        /// </summary>
        public void UpdateTask(Task task)
        {
            _database.UpdateTask(new TaskRow(task.Id, task.ProjectId, task.Name, task.Description, (int)task.CompletionOrder, (int)task.CompletionType, task.FileId, task.Indent));
        }

        public TaskResult GetBestResult(Task task, Guid accountId)
        {
            TaskResultRow row = _database.GetBestTaskResult(task.Id, accountId);
            if (row == null)
                return null;

            return TaskResult.CreateFrom(row);

        }

        public TaskResult GetLastResult(Task task, Guid accountId)
        {
            TaskResultRow row = _database.GetLastTaskResult(task.Id, accountId);
            if (row == null)
                return null;

            return TaskResult.CreateFrom(row);
        }

        /// <summary>
        /// Returns null when the Id is unknown or the assignment belongs to another task, for
        /// example an assignment of task B looked up through task A. The result is not added to
        /// task.Assignments.
        /// </summary>
        public TaskAssignment GetAssignment(Task task, Guid assignmentId)
        {
            TaskAssignmentRow row = _database.GetAssignment(assignmentId);
            if (row == null || task.Id != row.TaskId)
                return null;

            TaskAssignment assignment = TaskAssignment.CreateFrom(row);
            assignment.Task = task;
            return assignment;
        }

        /// <summary>
        /// The row's TaskId is taken from result.TaskId, so that property must be set on the
        /// result.
        /// </summary>
        public void CreateResult(Task task, TaskResult result)
        {
            _database.CreateTaskResult(new TaskResultRow(result.Id, result.AccountId, result.PercentComplete, (int)result.Result, result.CreatedUtc, result.TaskId));
        }
    };
}
