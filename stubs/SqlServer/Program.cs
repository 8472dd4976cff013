// Stand-in for SQL Server: dotnet run --project stubs/SqlServer -- src/Evnetec/Data/Tasks.sql [port]
using System;
using System.Threading;

namespace SqlServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            var server = new TdsServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 1433);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
