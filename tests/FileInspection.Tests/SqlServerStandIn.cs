/*
 * SqlServerStandIn launches python3 with the script, a port, a per-instance database file and the
 * schema, then waits for its "listening" line before exposing a connection string. Execute and
 * Rows each open their own ODBC connection and bind values positionally to '?' markers. Dispose
 * stops the process and deletes the database file.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace FileInspection.Tests
{
    /// <summary>
    /// Starts stubs/sqlserver.py on a free port of 127.0.0.1 with a fresh database made from
    /// src/Database.sql, and reaches it the way the program does: System.Data.Odbc and FreeTDS.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        readonly Process server;
        /// <summary>
        /// The GUID in the name gives each instance its own database file in the temp folder.
        /// </summary>
        readonly string databaseFile = Path.Combine(Path.GetTempPath(), "fi-db-" + Guid.NewGuid().ToString("N") + ".sqlite");
        public readonly string ConnectionString;

        public SqlServerStandIn()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until it reaches the directory that holds
            // stubs/sqlserver.py.
            while (!File.Exists(Path.Combine(root, "stubs", "sqlserver.py")))
                root = Path.GetDirectoryName(root);
            // Binding to port 0 lets the system choose a free port. The listener is then stopped
            // so the Python process can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            ProcessStartInfo start = new ProcessStartInfo("python3", string.Format("\"{0}\" {1} \"{2}\" --schema \"{3}\"",
                Path.Combine(root, "stubs", "sqlserver.py"), port, databaseFile, Path.Combine(root, "src", "Database.sql")));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            server = Process.Start(start);
            // Blocks on the first line of output. A first line that does not start with
            // "listening" throws.
            if (!server.StandardOutput.ReadLine().StartsWith("listening"))
                throw new InvalidOperationException("the SQL Server stand-in did not start");
            // The database name is FileInspection, and the connection uses TDS version 4.2.
            ConnectionString = "Driver=FreeTDS;Server=127.0.0.1;Port=" + port + ";Database=FileInspection;UID=sa;PWD=standin;TDS_Version=4.2";
        }

        public int Execute(string sql, params object[] values)
        {
            using (OdbcConnection connection = new OdbcConnection(ConnectionString))
            using (OdbcCommand command = new OdbcCommand(sql, connection))
            {
                connection.Open();
                // Each value fills the next '?' in order, and null is sent as DBNull.
                foreach (object value in values)
                    command.Parameters.AddWithValue("?", value ?? DBNull.Value);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns every result row as an object array, in column and read order.
        /// </summary>
        public List<object[]> Rows(string sql, params object[] values)
        {
            List<object[]> rows = new List<object[]>();
            using (OdbcConnection connection = new OdbcConnection(ConnectionString))
            using (OdbcCommand command = new OdbcCommand(sql, connection))
            {
                connection.Open();
                foreach (object value in values)
                    command.Parameters.AddWithValue("?", value);
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited, and that
            // case is ignored.
            try { server.Kill(); } catch (InvalidOperationException) { }
            server.WaitForExit(5000);
            // Deletes the database file, so no data carries over between instances.
            File.Delete(databaseFile);
        }
    }
}
