namespace Pulse.Apps.Tasks.Data
{    
    /// <summary>
    /// Factory to create a TaskDatabase instance
    /// </summary>
    public static class DatabaseFactory
    {
        /// <summary>
        /// Creates a TaskDatabase instance
        /// </summary>
        /// <param name="connectionString">The SQL Server connection string.</param>
        public static IDatabase Create(string connectionString)
        {
            // Each call returns a new instance, which opens a connection per operation rather than
            // holding one.
            return new Database(connectionString);
        }
    }
}
