/*
 * Plain data holder for one stored task result. Result holds the int code of a TaskResultCode, and
 * PercentComplete is null when its column is NULL.
 */
using System;

namespace Pulse.Apps.Tasks.Data
{
    public class TaskResultRow
    {
        public TaskResultRow()
        {
        }

        public TaskResultRow(Guid id, Guid accountId, int? percentComplete, int result, DateTime createdUtc, Guid taskId)
        {
            Id = id;
            AccountId = accountId;
            PercentComplete = percentComplete;
            Result = result;
            CreatedUtc = createdUtc;
            TaskId = taskId;
        }

        public Guid Id;
        public Guid AccountId;
        public int? PercentComplete;
        public int Result;
        public DateTime CreatedUtc;
        public Guid TaskId;
    }
}
