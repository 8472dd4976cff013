/*
 * Checks that store failures reach callers as DatabaseException wrapping the SqlException: for an
 * unreachable server, for a duplicate task id (as the DuplicateKeyException subtype) and for an
 * assignment whose task does not exist.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using Neudesic.Data;
using Pulse.Apps.Tasks.Data;
using Xunit;

namespace Pulse.Apps.Tasks.Tests
{
    public class ErrorTests
    {
        [Fact]
        public void UnreachableServerThrowsDatabaseException()
        {
            // Binding to port 0 and stopping at once leaves a free port with nothing listening;
            // Connect Timeout=2 keeps the failed connect short.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var store = new TaskStore(DatabaseFactory.Create("Server=127.0.0.1," + closedPort + ";User ID=pulse;Password=pulse;Connect Timeout=2"));

            var exception = Assert.Throws<DatabaseException>(() => store.GetTask(Guid.NewGuid()));
            Assert.IsType<SqlException>(exception.InnerException);
        }

        [Fact]
        public void DuplicateTaskIdThrowsDuplicateKeyException()
        {
            TaskStore store = StandIn.Open();
            Task task = store.Create(Guid.NewGuid(), "A", null);

            var exception = Assert.Throws<DuplicateKeyException>(() => store.Create(task, null));
            Assert.Equal(2627, ((SqlException)exception.InnerException).Number);
        }

        [Fact]
        public void AssignmentOfMissingTaskThrowsDatabaseException()
        {
            TaskStore store = StandIn.Open();
            // This task was never stored, so storing an assignment for it breaks a foreign key,
            // reported as 547.
            var missing = new Task { Id = Guid.NewGuid() };

            var exception = Assert.Throws<DatabaseException>(() => store.Assign(missing, Guid.NewGuid(), 0));
            Assert.Equal(547, ((SqlException)exception.InnerException).Number);
        }
    }
}
