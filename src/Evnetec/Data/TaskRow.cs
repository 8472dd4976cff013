/*
 * Plain data holder for one task row as the database layer reads and writes it. CompletionOrder
 * and CompletionType keep the int codes of their enums, Name maps to the Title column, and FileId
 * is null when that column is NULL.
 */
using System;

namespace Pulse.Apps.Tasks.Data
{
    public class TaskRow
    {
        public TaskRow()
        {
        }

        public TaskRow(Guid id, Guid projectId, string name, string description, int completionOrder, int completionType, Guid? fileId, int indent)
        {
            this.ProjectId = projectId;
            Id = id;
            Name = name;
            Description = description;
            this.CompletionOrder = completionOrder;
            this.CompletionType = completionType;
            FileId = fileId;
            Indent = indent;
        }

        public Guid Id;
        public string Name;
        public string Description;
        public int CompletionOrder;
        public Guid ProjectId;
        public int CompletionType;
        public Guid? FileId;
        public int Indent;
    }
}
