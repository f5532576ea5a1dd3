using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SymeNix.SyncManager.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/sqlserver) on the port of App.config's
    /// MSMConnectionString, with a fresh SQLite file holding etweb.sql and MSMCommon's schema, and
    /// ends it by its process id when the tests end.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        private readonly Process m_Process;
        private readonly string m_Database = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N") + ".db");

        public string ConnectionString { get; private set; }

        public StandInFixture()
        {
            ConnectionString = ConfigurationManager.ConnectionStrings["MSMConnectionString"].ConnectionString;
            var port = new SqlConnectionStringBuilder(ConnectionString).DataSource.Split(',')[1];
            var arguments = string.Format("\"{0}\" --port {1} --db \"{2}\" --init \"{3}\" \"{4}\"",
                RootPath("stubs/sqlserver/tds_sqlite.py"), port, m_Database,
                RootPath("stubs/sqlserver/etweb.sql"), RootPath("SymeNix.SyncManager.MSMCommon/src/Schema/MSMCommon.sql"));

            m_Process = Process.Start(new ProcessStartInfo("python3", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            // The stand-in prints its first line once it listens; it prints nothing if it fails.
            if (m_Process.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("The SQL Server stand-in did not start: python3 " + arguments);
        }

        /// <summary>
        /// A path under the repository's root, the folder above the tests that holds the solution.
        /// </summary>
        public static string RootPath(string RelativePath)
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "SymeNix.SyncManager.sln")))
                folder = folder.Parent;
            return Path.Combine(folder.FullName, RelativePath);
        }

        public void Dispose()
        {
            m_Process.Kill();
            m_Process.WaitForExit();
            File.Delete(m_Database);
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}
