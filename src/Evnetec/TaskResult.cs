/*
 * Domain model of one recorded outcome of a task for an account, typed with TaskResultCode.
 * CreateFrom copies a TaskResultRow field by field and casts the int Result code to the enum
 * without checking it. TaskStore turns a TaskResult back into a row with the reverse cast.
 */
using System;

namespace Pulse.Apps.Tasks
{
    /// <summary>
    /// Object to encapsulate a task result.
    /// </summary>
    public class TaskResult
    {
        public Guid TaskId { get; set; }

        public Guid AccountId { get; set; }

        public int? PercentComplete { get; set; }

        public TaskResultCode Result { get; set; }

        public Guid Id { get; set; }

        public DateTime CreatedUtc { get; set; }

        public TaskResult()
        {
        }

        public TaskResult(Guid id, Guid accountId, int? percentComplete, TaskResultCode result, DateTime createdUtc, Guid taskId)
        {
            Id = id;
            AccountId = accountId;
            PercentComplete = percentComplete;
            Result = result;
            CreatedUtc = createdUtc;
            TaskId = taskId;
        }

        internal static TaskResult CreateFrom(Data.TaskResultRow r)
        {
            return new TaskResult(r.Id, r.AccountId, r.PercentComplete, (TaskResultCode)r.Result, r.CreatedUtc, r.TaskId);
        }
    }
}
