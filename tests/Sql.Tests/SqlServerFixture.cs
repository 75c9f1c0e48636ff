/*
 * Starts SqlServer.exe under mono with port argument 0 and builds the connection string from the
 * endpoint printed on its first output line. Dispose kills the process. The constructor blocks
 * until that line arrives, and a missing or different line throws, so the class's tests fail at
 * setup.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Sql.Tests
{
    /// <summary>Starts the SQL Server stand-in (stubs/SqlServer) on a free port of 127.0.0.1 (one each test class) and stops it.</summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private readonly Process process;
        public readonly string ConnectionString;

        public SqlServerFixture()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string line = process.StandardOutput.ReadLine() ?? "";
            if (!line.StartsWith("SqlServer ready on "))
                throw new InvalidOperationException("The SQL Server stand-in did not start: " + line);
            // The catalog and login are fixed, and only the data source comes from the process
            // output.
            ConnectionString = "Data Source=" + line.Substring("SqlServer ready on ".Length) + ";Initial Catalog=WSS;User ID=sa;Password=sa";
        }

        public void Dispose()
        {
            // Only a process still running is killed, since Kill on an exited process throws.
            if (!process.HasExited)
                process.Kill();
            process.Dispose();
        }
    }
}
