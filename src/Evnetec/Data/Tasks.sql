-- The Pulse task store's database: run once on the SQL Server that the connection string names.
CREATE TABLE Task (
    Id uniqueidentifier NOT NULL PRIMARY KEY,
    ProjectId uniqueidentifier NOT NULL,
    Position int NOT NULL,
    Title nvarchar(256) NOT NULL,
    Description nvarchar(4000) NOT NULL,
    CompletionOrder int NOT NULL,
    CompletionType int NOT NULL,
    FileId uniqueidentifier NULL,
    Indent int NOT NULL
)
GO
CREATE TABLE TaskAssignment (
    Id uniqueidentifier NOT NULL PRIMARY KEY,
    TaskId uniqueidentifier NOT NULL REFERENCES Task (Id) ON DELETE CASCADE,
    AssignedToAccountId uniqueidentifier NOT NULL,
    AssignedByAccountId uniqueidentifier NOT NULL,
    Status int NOT NULL,
    AssignedUtc datetime NOT NULL,
    DueUtc datetime NULL,
    CompletedUtc datetime NULL
)
GO
CREATE TABLE TaskResult (
    Id uniqueidentifier NOT NULL PRIMARY KEY,
    TaskId uniqueidentifier NOT NULL REFERENCES Task (Id) ON DELETE CASCADE,
    AccountId uniqueidentifier NOT NULL,
    PercentComplete int NULL,
    Result int NOT NULL,
    CreatedUtc datetime NOT NULL
)
GO
-- A project's tasks are ordered by Position, from 1; gaps may stay.
CREATE PROCEDURE App_Task_Create
    @Id uniqueidentifier, @ProjectId uniqueidentifier, @AfterTaskId uniqueidentifier,
    @Title nvarchar(256), @Description nvarchar(4000), @CompletionOrder int, @CompletionType int,
    @FileId uniqueidentifier, @Indent int
AS
    UPDATE Task SET Position = Position + 1
    WHERE ProjectId = @ProjectId AND Position > COALESCE((SELECT Position FROM Task WHERE Id = @AfterTaskId), 0);
    INSERT INTO Task (Id, ProjectId, Position, Title, Description, CompletionOrder, CompletionType, FileId, Indent)
    SELECT @Id, @ProjectId, COALESCE(MAX(Position), 0) + 1, @Title, @Description, @CompletionOrder, @CompletionType, @FileId, @Indent
    FROM Task WHERE Id = @AfterTaskId;
GO
CREATE PROCEDURE App_Task_Move_After @TaskId uniqueidentifier, @AfterTaskId uniqueidentifier
AS
    UPDATE Task SET Position = Position + 1
    WHERE ProjectId = (SELECT ProjectId FROM Task WHERE Id = @TaskId)
        AND Position > COALESCE((SELECT Position FROM Task WHERE Id = @AfterTaskId), 0);
    UPDATE Task SET Position = COALESCE((SELECT Position FROM Task WHERE Id = @AfterTaskId), 0) + 1
    WHERE Id = @TaskId;
GO
CREATE PROCEDURE App_Task_Update
    @Id uniqueidentifier, @Title nvarchar(256), @Description nvarchar(4000), @CompletionOrder int,
    @CompletionType int, @FileId uniqueidentifier, @Indent int
AS
    UPDATE Task SET Title = @Title, Description = @Description, CompletionOrder = @CompletionOrder,
        CompletionType = @CompletionType, FileId = @FileId, Indent = @Indent
    WHERE Id = @Id;
GO
CREATE PROCEDURE App_Task_Delete @Id uniqueidentifier
AS
    DELETE FROM Task WHERE Id = @Id;
GO
CREATE PROCEDURE App_Task_Get @Id uniqueidentifier
AS
    SELECT Id, ProjectId, Title, Description, CompletionOrder, CompletionType, FileId, Indent
    FROM Task WHERE Id = @Id;
GO
CREATE PROCEDURE App_Task_List_ByProjectId @ProjectId uniqueidentifier, @AfterTaskId uniqueidentifier
AS
    SELECT Id, ProjectId, Title, Description, CompletionOrder, CompletionType, FileId, Indent
    FROM Task
    WHERE ProjectId = @ProjectId AND Position > COALESCE((SELECT Position FROM Task WHERE Id = @AfterTaskId), 0)
    ORDER BY Position;
GO
CREATE PROCEDURE App_TaskAssignment_Create
    @Id uniqueidentifier, @AssignedByAccountId uniqueidentifier, @AssignedToAccountId uniqueidentifier,
    @Status int, @TaskId uniqueidentifier, @DueUtc datetime, @CompletedUtc datetime, @AssignedUtc datetime
AS
    INSERT INTO TaskAssignment (Id, TaskId, AssignedToAccountId, AssignedByAccountId, Status, AssignedUtc, DueUtc, CompletedUtc)
    VALUES (@Id, @TaskId, @AssignedToAccountId, @AssignedByAccountId, @Status, @AssignedUtc, @DueUtc, @CompletedUtc);
GO
CREATE PROCEDURE App_TaskAssignment_Update
    @Id uniqueidentifier, @AssignedByAccountId uniqueidentifier, @AssignedToAccountId uniqueidentifier,
    @Status int, @TaskId uniqueidentifier, @DueUtc datetime, @CompletedUtc datetime, @AssignedUtc datetime
AS
    UPDATE TaskAssignment SET TaskId = @TaskId, AssignedToAccountId = @AssignedToAccountId,
        AssignedByAccountId = @AssignedByAccountId, Status = @Status, AssignedUtc = @AssignedUtc,
        DueUtc = @DueUtc, CompletedUtc = @CompletedUtc
    WHERE Id = @Id;
GO
CREATE PROCEDURE App_TaskAssignment_Delete @Id uniqueidentifier
AS
    DELETE FROM TaskAssignment WHERE Id = @Id;
GO
CREATE PROCEDURE App_TaskAssignment_Get @Id uniqueidentifier
AS
    SELECT Id, TaskId, AssignedToAccountId, AssignedByAccountId, Status, AssignedUtc, DueUtc, CompletedUtc
    FROM TaskAssignment WHERE Id = @Id;
GO
CREATE PROCEDURE App_TaskAssignment_List_ByTaskId @TaskId uniqueidentifier
AS
    SELECT Id, TaskId, AssignedToAccountId, AssignedByAccountId, Status, AssignedUtc, DueUtc, CompletedUtc
    FROM TaskAssignment WHERE TaskId = @TaskId
    ORDER BY AssignedUtc;
GO
CREATE PROCEDURE App_TaskResult_Create
    @Id uniqueidentifier, @TaskId uniqueidentifier, @AccountId uniqueidentifier, @PercentComplete int,
    @Result int, @CreatedUtc datetime
AS
    INSERT INTO TaskResult (Id, TaskId, AccountId, PercentComplete, Result, CreatedUtc)
    VALUES (@Id, @TaskId, @AccountId, @PercentComplete, @Result, @CreatedUtc);
GO
CREATE PROCEDURE App_TaskResult_List @TaskId uniqueidentifier
AS
    SELECT Id, TaskId, AccountId, PercentComplete, Result, CreatedUtc
    FROM TaskResult WHERE TaskId = @TaskId
    ORDER BY CreatedUtc;
GO
CREATE PROCEDURE App_TaskResult_List_ByAdcountId @TaskId uniqueidentifier, @AccountId uniqueidentifier
AS
    SELECT Id, TaskId, AccountId, PercentComplete, Result, CreatedUtc
    FROM TaskResult WHERE TaskId = @TaskId AND AccountId = @AccountId
    ORDER BY CreatedUtc;
GO
-- The best result first: highest Result, then highest PercentComplete, then newest.
CREATE PROCEDURE App_TaskResult_Get_Best @TaskId uniqueidentifier, @AccountId uniqueidentifier
AS
    SELECT Id, TaskId, AccountId, PercentComplete, Result, CreatedUtc
    FROM TaskResult WHERE TaskId = @TaskId AND AccountId = @AccountId
    ORDER BY Result DESC, PercentComplete DESC, CreatedUtc DESC;
GO
-- The last result first: newest.
CREATE PROCEDURE App_TaskResult_Get_Last @TaskId uniqueidentifier, @AccountId uniqueidentifier
AS
    SELECT Id, TaskId, AccountId, PercentComplete, Result, CreatedUtc
    FROM TaskResult WHERE TaskId = @TaskId AND AccountId = @AccountId
    ORDER BY CreatedUtc DESC;
GO
