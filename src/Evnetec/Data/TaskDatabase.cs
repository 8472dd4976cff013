/*
 * Data access layer that turns each task, assignment and result operation into one SQL Server
 * stored procedure call. Every public method opens its own connection through getConnection, binds
 * parameters by name, runs the procedure and disposes the command and connection before returning,
 * so separate calls never share a connection or transaction. Reads map each result row into a
 * TaskRow, TaskResultRow or TaskAssignmentRow through the get...Row helpers, turning DBNull into
 * null with nullable<T>. Any SqlException, including a failure to open the connection, is
 * converted by wrap before it leaves the class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using Neudesic.Data;

namespace Pulse.Apps.Tasks.Data
{
    /// <summary>
    /// Implements IDatabase; the only state is the connection string, so nothing carries over from
    /// one call to the next.
    /// </summary>
    public class Database : IDatabase
    {
        /// <summary>
        /// Set once in the constructor and read by getConnection on every call.
        /// </summary>
        string _connectionString;

        public Database(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns a connection that is already open, and the caller owns and disposes it. Opening
        /// happens inside each caller's try block, so a failure to connect also goes through wrap.
        /// </summary>
        SqlConnection getConnection()
        {
            var connection = new SqlConnection(_connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Turns a column value that may be DBNull into a Nullable&lt;T&gt;: DBNull gives null, and
        /// anything else is unboxed with (T)o. Unboxing needs the boxed type to be exactly T, so an
        /// int column read as nullable&lt;long&gt; throws InvalidCastException.
        /// </summary>
        Nullable<T> nullable<T>(object o)
            where T: struct
        {
            if (o == DBNull.Value)
                return null;
            return new Nullable<T>((T)o);
        }

        /// <summary>
        /// Maps a SqlException to the DatabaseException the caller throws, choosing the message and
        /// trace level by SqlException.Number. Each branch passes the new exception through
        /// Diag.Utility.HelpThrow with a TraceEventType and casts the result back to
        /// DatabaseException. The duplicate-key branch is the only one traced at Information rather
        /// than Error.
        /// </summary>
        static DatabaseException wrap(SqlException exception)
        {
            // This number gets a fixed connection message in place of the server text and keeps no
            // inner exception.
            if(exception.Number==53)
                return (DatabaseException)Diag.Utility.HelpThrow(TraceEventType.Error, new DatabaseException("Unable to connect to the specified server. Verify that the server name is correct and the server has been configured to allow remote connections."));

            // This number and 50000 below keep the server's own message and the original
            // exception.
            if (exception.Number == 1801)
                return (DatabaseException)Diag.Utility.HelpThrow(TraceEventType.Error, new DatabaseException(exception.Message, exception));

            // Duplicate-key failures surface as DuplicateKeyException with a generic message, and
            // the SqlException is kept as the inner exception.
            if (exception.Number == 2627)
                return (DatabaseException)Diag.Utility.HelpThrow(TraceEventType.Information, new DuplicateKeyException("An item with the same key already exists", exception));

            if (exception.Number == 50000)
                return (DatabaseException)Diag.Utility.HelpThrow(TraceEventType.Error, new DatabaseException(exception.Message, exception));

            // Every other number: the text appends the server message and the number, so number
            // 123 with message "Bad" gives "A database error occured: Bad(123)".
            return (DatabaseException)Diag.Utility.HelpThrow(TraceEventType.Error, new DatabaseException("A database error occured: " + exception.Message + "(" + exception.Number + ")", exception));
        }

        /// <summary>
        /// Builds a TaskRow from the current reader row, with the Title column filling the Name
        /// field. Every column read by direct cast must be non-NULL and of exactly that CLR type,
        /// or the cast throws InvalidCastException. That exception is not a SqlException, so it
        /// escapes without wrap. Only FileId may be NULL.
        /// </summary>
        TaskRow getTaskRow(SqlDataReader reader)
        {
            return new TaskRow(
                (Guid)reader["Id"],
                (Guid)reader["ProjectId"],
                (string)reader["Title"],
                (string)reader["Description"],
                (int)reader["CompletionOrder"],
                (int)reader["CompletionType"],
                nullable<Guid>(reader["FileId"]),
                (int)reader["Indent"]
                );
        }

        /// <summary>
        /// Builds a TaskResultRow from the current row; only PercentComplete may be NULL. The
        /// arguments follow the constructor's order, which puts TaskId last.
        /// </summary>
        TaskResultRow getTaskResultRow(SqlDataReader reader)
        {
            return new TaskResultRow(
                (Guid)reader["Id"],
                (Guid)reader["AccountId"],
                nullable<int>(reader["PercentComplete"]),
                (int)reader["Result"],
                (DateTime)reader["CreatedUtc"],
                (Guid)reader["TaskId"]
                );
        }

        /// <summary>
        /// Builds a TaskAssignmentRow from the current row. DueUtc and CompletedUtc may be NULL,
        /// and the AssignedToAccountId and AssignedByAccountId columns fill the AssignedToAccount
        /// and AssignedByAccount fields.
        /// </summary>
        TaskAssignmentRow getTaskAssignmentRow(SqlDataReader reader)
        {
            return new TaskAssignmentRow(
                (Guid)reader["Id"],
                (Guid)reader["TaskId"],
                (Guid)reader["AssignedToAccountId"],
                (Guid)reader["AssignedByAccountId"],
                (int)reader["Status"],
                nullable<DateTime>(reader["DueUtc"]),
                (DateTime)reader["AssignedUtc"],
                nullable<DateTime>(reader["CompletedUtc"])
                );
        }

        /// <summary>
        /// Inserts one result row through App_TaskResult_Create, sending Result as its int code and
        /// a null PercentComplete as DBNull.
        /// </summary>
        public void CreateTaskResult(TaskResultRow result)
        {
            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_TaskResult_Create", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", result.Id);
                        command.Parameters.AddWithValue("@TaskId", result.TaskId);
                        command.Parameters.AddWithValue("@AccountId", result.AccountId);
                        // The cast to object lets ?? combine an int? with DBNull.Value, which is
                        // how SQL NULL is sent.
                        command.Parameters.AddWithValue("@PercentComplete", result.PercentComplete ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@Result", result.Result);
                        command.Parameters.AddWithValue("@CreatedUtc", result.CreatedUtc);
                        command.ExecuteNonQuery();

                    }
                }
            }
            catch (SqlException exception)
            {
                throw wrap(exception);
            }
        }

        /// <summary>
        /// Returns the first row App_TaskResult_Get_Best yields for this task and account, or null
        /// when it yields none. Which result counts as best is decided by the procedure.
        /// </summary>
        public TaskResultRow GetBestTaskResult(Guid taskId, Guid accountId)
        {
            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_TaskResult_Get_Best", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@TaskId", taskId);
                        command.Parameters.AddWithValue("@AccountId", accountId);
                        var reader = command.ExecuteReader();
                        if (reader.Read())
                            return getTaskResultRow(reader);
                        return null;
                    }
                }
            }
            catch (SqlException exception)
            {
                throw wrap(exception);
            }
        }

        /// <summary>
        /// Same shape as GetBestTaskResult but calls App_TaskResult_Get_Last; returns null when the
        /// procedure returns no row.
        /// </summary>
        public TaskResultRow GetLastTaskResult(Guid taskId, Guid accountId)
        {
            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_TaskResult_Get_Last", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@TaskId", taskId);
                        command.Parameters.AddWithValue("@AccountId", accountId);
                        var reader = command.ExecuteReader();
                        if (reader.Read())
                            return getTaskResultRow(reader);
                        return null;
                    }
                }
            }
            catch (SqlException exception)
            {
                throw wrap(exception);
            }
        }

        /// <summary>
        /// Collects every row App_TaskResult_List returns for the task, across all accounts, in the
        /// procedure's order. A task with no results gives an empty list, not null.
        /// </summary>
        public List<TaskResultRow> ListTaskResults(Guid taskId)
        {
            var list = new List<TaskResultRow>();

            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_TaskResult_List", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@TaskId", taskId);
                        var reader = command.ExecuteReader();
                        while (reader.Read())
                            list.Add(getTaskResultRow(reader));
                    }
                }
            }
            catch (SqlException exception)
            {
                throw wrap(exception);
            }

            return list;
        }

        /// <summary>
        /// Overload that also filters by account; it follows the same empty-list rule.
        /// </summary>
        public List<TaskResultRow> ListTaskResults(Guid taskId, Guid accountId)
        {
            var list = new List<TaskResultRow>();

            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_TaskResult_List_ByAdcountId", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@TaskId", taskId);
                        command.Parameters.AddWithValue("@AccountId", accountId);
                        var reader = command.ExecuteReader();
                        while (reader.Read())
                            list.Add(getTaskResultRow(reader));
                    }
                }
            }
            catch (SqlException exception)
            {
                throw wrap(exception);
            }

            return list;
        }

        /// <summary>
        /// Repositions a task by naming the task it should follow. A null afterTaskId is sent as
        /// DBNull, and its meaning is left to App_Task_Move_After.
        /// </summary>
        public void MoveTask(Guid taskId, Nullable<Guid> afterTaskId)
        {
            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_Task_Move_After", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@TaskId", taskId);
                        command.Parameters.AddWithValue("@AfterTaskId", afterTaskId??(object)DBNull.Value);
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception) { throw wrap(exception); }
        }

        public void CreateTask(TaskRow task, Nullable<Guid> afterTaskId)
        {
            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_Task_Create", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", task.Id);
                        command.Parameters.AddWithValue("@ProjectId", task.ProjectId);
                        command.Parameters.AddWithValue("@AfterTaskId", afterTaskId??(object)DBNull.Value);
                        command.Parameters.AddWithValue("@Title", task.Name);
                        command.Parameters.AddWithValue("@Description", task.Description);
                        command.Parameters.AddWithValue("@CompletionOrder", task.CompletionOrder);
                        command.Parameters.AddWithValue("@CompletionType", task.CompletionType);
                        // FileId is unwrapped to its Guid or sent as DBNull; UpdateTask does the
                        // same.
                        command.Parameters.AddWithValue("@FileId", task.FileId.HasValue ? task.FileId.Value : (object)DBNull.Value);
                        command.Parameters.AddWithValue("@Indent", task.Indent);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception) { throw wrap(exception); }
        }

        /// <summary>
        /// Inserts an assignment, sending Status as its int code and each empty optional date as
        /// DBNull.
        /// </summary>
        public void CreateAssignment(TaskAssignmentRow assignment)
        {
            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_TaskAssignment_Create", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", assignment.Id);
                        command.Parameters.AddWithValue("@AssignedByAccountId", assignment.AssignedByAccount);
                        command.Parameters.AddWithValue("@AssignedToAccountId", assignment.AssignedToAccount);
                        command.Parameters.AddWithValue("@Status", assignment.Status);
                        command.Parameters.AddWithValue("@TaskId", assignment.TaskId);
                        command.Parameters.AddWithValue("@DueUtc", assignment.DueUtc.HasValue ? assignment.DueUtc : (object)DBNull.Value);
                        command.Parameters.AddWithValue("@CompletedUtc", assignment.CompletedUtc.HasValue ? assignment.CompletedUtc : (object)DBNull.Value);
                        command.Parameters.AddWithValue("@AssignedUtc", assignment.AssignedUtc);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception) 
            { 
                throw wrap(exception); 
            }
        }

        /// <summary>
        /// Updates a task's stored fields by Id. ProjectId and position are not sent, so this
        /// cannot move a task; position changes go through MoveTask.
        /// </summary>
        public void UpdateTask(TaskRow task)
        {
            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_Task_Update", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", task.Id);
                        command.Parameters.AddWithValue("@Title", task.Name);
                        command.Parameters.AddWithValue("@Description", task.Description);
                        command.Parameters.AddWithValue("@CompletionOrder", task.CompletionOrder);
                        command.Parameters.AddWithValue("@CompletionType", task.CompletionType);
                        command.Parameters.AddWithValue("@FileId", task.FileId.HasValue ? task.FileId.Value : (object)DBNull.Value);                        
                        command.Parameters.AddWithValue("@Indent", task.Indent);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception) { throw wrap(exception); }
        }

        public void UpdateAssignment(TaskAssignmentRow assignment)
        {
            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_TaskAssignment_Update", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", assignment.Id);
                        command.Parameters.AddWithValue("@AssignedByAccountId", assignment.AssignedByAccount);
                        command.Parameters.AddWithValue("@AssignedToAccountId", assignment.AssignedToAccount);
                        command.Parameters.AddWithValue("@Status", assignment.Status);
                        command.Parameters.AddWithValue("@TaskId", assignment.TaskId);
                        command.Parameters.AddWithValue("@DueUtc", assignment.DueUtc.HasValue?assignment.DueUtc:(object)DBNull.Value);
                        command.Parameters.AddWithValue("@CompletedUtc", assignment.CompletedUtc.HasValue ? assignment.CompletedUtc : (object)DBNull.Value);
                        command.Parameters.AddWithValue("@AssignedUtc", assignment.AssignedUtc);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception) { throw wrap(exception); }
        }

        /// <summary>
        /// Deletes a task by Id; what happens to its assignments and results is up to
        /// App_Task_Delete.
        /// </summary>
        public void DeleteTask(Guid id)
        {
            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_Task_Delete", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", id);
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception) { throw wrap(exception); }
        }

        /// <summary>
        /// Deletes one assignment by Id.
        /// </summary>
        public void DeleteAssignment(Guid id)
        {
            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_TaskAssignment_Delete", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", id);
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception) { throw wrap(exception); }
        }

        /// <summary>
        /// Returns the first row App_Task_Get yields for the Id, or null if there is none.
        /// Returning from inside the using blocks still disposes the reader, command and
        /// connection.
        /// </summary>
        public TaskRow GetTask(Guid id)
        {
            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_Task_Get", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", id);

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                                return getTaskRow(reader);
                            return null;
                        }
                    }
                }
            }
            catch (SqlException exception) { throw wrap(exception); }
        }

        /// <summary>
        /// Lists a project's tasks in the order App_Task_List_ByProjectId returns them. afterTaskId
        /// is sent as DBNull when null, and how it narrows the list is up to the procedure.
        /// </summary>
        public List<TaskRow> ListTasksByProject(Guid projectId, Nullable<Guid> afterTaskId)
        {
            List<TaskRow> list = new List<TaskRow>();

            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_Task_List_ByProjectId", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@ProjectId", projectId);
                        command.Parameters.AddWithValue("@AfterTaskId", afterTaskId ?? (object)DBNull.Value);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                list.Add(getTaskRow(reader));
                            }
                        }
                    }
                }
            }
            catch (SqlException exception) { throw wrap(exception); }

            return list;
        }     

        /// <summary>
        /// Returns the assignment with this Id, or null. It does not check which task the
        /// assignment belongs to; TaskStore.GetAssignment does that.
        /// </summary>
        public TaskAssignmentRow GetAssignment(Guid id)
        {
            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_TaskAssignment_Get", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", id);

                        using (var reader = command.ExecuteReader())
                        {
                            if(reader.Read())
                                return getTaskAssignmentRow(reader);
                            return null;
                        }
                    }
                }
            }
            catch (SqlException exception) { throw wrap(exception); }
        }

        /// <summary>
        /// Lists all assignments of a task; gives an empty list when there are none.
        /// </summary>
        public List<TaskAssignmentRow> ListAssignmentsByTask(Guid taskId)
        {
            List<TaskAssignmentRow> list = new List<TaskAssignmentRow>();

            try
            {
                using (var connection = getConnection())
                {
                    using (var command = new SqlCommand("App_TaskAssignment_List_ByTaskId", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@TaskId", taskId);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                list.Add(getTaskAssignmentRow(reader));
                            }
                        }
                    }
                }
            }
            catch (SqlException exception) { throw wrap(exception); }

            return list;
        }        
    }    
}
