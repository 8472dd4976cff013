/*
 * Domain model of a task and its collection of assignments. A Task carries typed enums where
 * TaskRow carries int codes, and CreateFrom converts a row into a Task without loading any
 * assignments. TaskAssignments keeps each assignment's Task property pointing at the owning task
 * as items are added, replaced or removed, so code holding a TaskAssignment can reach its task.
 */
using System;
using Pulse.Apps.Tasks.Data;

namespace Pulse.Apps.Tasks
{
    /// <summary>
    /// Object to encapsulate a task
    /// </summary>
    public class Task
    {
        /// <summary>
        /// Every constructor runs this one, so Assignments is never null.
        /// </summary>
        public Task()
        {
            Assignments = new TaskAssignments(this);
        }

        public Guid Id { get; set; }

        public Guid ProjectId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public CompletionOrder CompletionOrder { get; set; }

        public CompletionType CompletionType { get; set; }

        public Guid? FileId { get; set; }

        public int Indent { get; set; }

        public TaskAssignments Assignments { get; private set; }

        public Task(Guid id, Guid projectId, string name, string description, CompletionOrder order, CompletionType completionType, Guid? fileId, int indent) : this()
        {
            this.ProjectId = projectId;
            Id = id;
            Name = name;
            Description = description;
            this.CompletionOrder = order;
            this.CompletionType = completionType;
            FileId = fileId;
            Indent = indent;
        }

        /// <summary>
        /// Returns null for a null row. The int codes are cast to the enums without checking, so an
        /// unknown code gives an enum value with no name.
        /// </summary>
        internal static Task CreateFrom(TaskRow taskRow)
        {
            if (taskRow == null)
                return null;

            return new Task(taskRow.Id, taskRow.ProjectId, taskRow.Name, taskRow.Description, (CompletionOrder)taskRow.CompletionOrder, (CompletionType)taskRow.CompletionType, taskRow.FileId, taskRow.Indent);
        }
    }

    /// <summary>
    /// Collection of task assignments.
    /// </summary>
    public class TaskAssignments : System.Collections.ObjectModel.Collection<TaskAssignment>
    {
        Task _task;
        public TaskAssignments(Task task)
        {
            _task = task;
        }

        /// <summary>
        /// Sets the back-reference after the base insert; Add goes through this method.
        /// </summary>
        protected override void InsertItem(int index, TaskAssignment item)
        {
            base.InsertItem(index, item);
            item.Task = _task;
        }

        protected override void RemoveItem(int index)
        {
            TaskAssignment old = this[index];
            base.RemoveItem(index);
            old.Task = null;
        }

        protected override void SetItem(int index, TaskAssignment item)
        {
            TaskAssignment old = this[index];
            base.SetItem(index, item);
            item.Task = _task;
            old.Task = null;
        }
    }
}
