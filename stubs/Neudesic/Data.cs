// Stands in for the maker's Neudesic.Data library: only the members that Pulse.Apps.Tasks calls.
using System;

namespace Neudesic.Data
{
    /// <summary>
    /// A database operation failed.
    /// </summary>
    public class DatabaseException : Exception
    {
        public DatabaseException(string message) : base(message)
        {
        }

        public DatabaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// An item with the same key already exists.
    /// </summary>
    public class DuplicateKeyException : DatabaseException
    {
        public DuplicateKeyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
