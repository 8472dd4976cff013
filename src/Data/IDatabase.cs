/*
 * Declares one storage contract for three row types: tasks, task assignments and task results.
 * Tasks and assignments can be created, updated, deleted, read and listed, while results can only
 * be created and read. No result row can be updated or deleted through this interface.
 */
using System.Collections.Generic;
using System;


namespace Pulse.Apps.Tasks.Data
{

    public interface IDatabase
    {

        /// <summary>
        /// afterTaskId is nullable, so implementations must accept calls made without a reference
        /// task.
        /// </summary>
        void CreateTask(TaskRow task, Guid? afterTaskId);
        
        void MoveTask(Guid taskId, Guid? afterTaskId);
        
        void CreateAssignment(TaskAssignmentRow assignment);
        
        void UpdateTask(TaskRow task);
        
        void UpdateAssignment(TaskAssignmentRow assignment);
        
        void DeleteTask(Guid id);
        
        void DeleteAssignment(Guid id);
        
        void CreateTaskResult(TaskResultRow result);
        
        /// <summary>
        /// One overload takes only a task id; the other also takes an account id.
        /// </summary>
        List<TaskResultRow> ListTaskResults(Guid taskId);

        List<TaskResultRow> ListTaskResults(Guid taskId, Guid accountId);

        TaskResultRow GetBestTaskResult(Guid taskId, Guid accountId);

        TaskResultRow GetLastTaskResult(Guid taskId, Guid accountId);
        
        TaskRow GetTask(Guid id);
        
        TaskAssignmentRow GetAssignment(Guid id);
        
        List<TaskRow> ListTasksByProject(Guid projectId, Guid? afterTaskId);
        
        List<TaskAssignmentRow> ListAssignmentsByTask(Guid taskId);
    
    }

}
