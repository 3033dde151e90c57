/*
 * Sets up one separate copy of the service for a test class. It finds the repository root and
 * builds a SQLite database in a new temporary folder from the schema plus seed rows. It then
 * starts the host program under mono on a free loopback port, with that folder as its working
 * directory, and waits for the host's first output line. Tests call the service through Get,
 * GetText and Post and check the database directly through Execute and Rows. Dispose ends the
 * process before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Mono.Data.Sqlite;

namespace EasyTrackerWebServices.Tests
{
    /// <summary>
    /// starts the service as the README does, on a fresh database in a temporary folder, and stops it after
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        private readonly Process _host;
        private readonly HttpClient _client = new HttpClient();

        public string Folder { get; private set; }
        public string BaseAddress { get; private set; }

        public ServiceFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until one holds src/App_Data/schema.sql. At the
            // file-system root, GetDirectoryName returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "src", "App_Data", "schema.sql")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            Folder = Path.Combine(Path.GetTempPath(), "easytracker-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "App_Data"));
            // Runs the schema and the seed as one script. The seed gives users 2 to 4 a bound
            // device and user 1 no device but a password hash, and adds two stores and three
            // tasks, two of them for user 2.
            Execute(File.ReadAllText(Path.Combine(root, "src", "App_Data", "schema.sql")) + @"
                INSERT INTO Users (UserId, FirstName, LastName, Email, UserName, DeviceId, PasswordHash) VALUES
                    (1, 'Nimal', 'Perera', 'nimal@example.com', 'nimal', NULL,
                     '2bb80d537b1da3e38bd30361aa855686bde0eacd7162fef6a25fe97bf527a25b'),
                    (2, 'Kamala', 'Silva', 'kamala@example.com', 'kamala', 'phone-kamala', NULL),
                    (3, 'Ruwan', 'Fernando', NULL, 'ruwan', 'phone-ruwan', NULL),
                    (4, 'Sunil', 'Jayasuriya', NULL, 'sunil', 'phone-sunil', NULL);
                INSERT INTO Stores VALUES
                    (1, 'Main Street Store', 6.9271, 79.8612, '12 Main Street', NULL, 'Colombo', 'Colombo 03', 'Western'),
                    (2, 'Lake Road Store', 7.2906, 80.6337, '4 Lake Road', 'Bogambara', 'Kandy', 'Kandy', 'Central');
                INSERT INTO Tasks VALUES (1, 2, 1, 'Count the shelf stock'), (2, 2, 2, 'Check prices'), (3, 3, 1, 'Photos');");

            // Port 0 lets the system pick a free port; the listener is stopped at once so that the
            // host can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BaseAddress = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();

            // The executable path is quoted in case it contains spaces; standard output is
            // redirected so that the start line can be read.
            _host = Process.Start(new ProcessStartInfo("mono",
                    "\"" + Path.Combine(root, "stubs", "bin", "EasyTrackerHost.exe") + "\" " + BaseAddress)
                {
                    WorkingDirectory = Folder,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                });
            // Blocks until the host writes its first line, which it does after opening its
            // endpoint; gives null if the process exits first.
            string line = _host.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("Listening at"))
            {
                throw new InvalidOperationException("the host did not start: " + line);
            }
        }

        private SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=" + Path.Combine(Folder, "App_Data", "easytracker.db"));
            connection.Open();
            return connection;
        }

        public void Execute(string sql)
        {
            using (SqliteConnection connection = Open())
            {
                // The whole text, with its several statements, runs as one command.
                new SqliteCommand(sql, connection).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// the rows of a query, each as its columns joined by '|'
        /// </summary>
        public List<string> Rows(string sql)
        {
            using (SqliteConnection connection = Open())
            {
                using (var reader = new SqliteCommand(sql, connection).ExecuteReader())
                {
                    var rows = new List<string>();
                    while (reader.Read())
                    {
                        // Values are written with the invariant culture, so decimals use a dot,
                        // and a NULL column becomes an empty string; for example, a user without a
                        // device reads as "name|".
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture))));
                    }
                    return rows;
                }
            }
        }

        public HttpResponseMessage Get(string path)
        {
            // Paths are relative to the service's Tasks address; .Result blocks until the response
            // arrives.
            return _client.GetAsync(BaseAddress + "Tasks/" + path).Result;
        }

        public string GetText(string path)
        {
            return Get(path).Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// posts a body as the phone does: text or bytes, with no JSON content type
        /// </summary>
        public string Post(string path, HttpContent body)
        {
            return _client.PostAsync(BaseAddress + "Tasks/" + path, body).Result.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            // The folder is deleted only after the process has exited.
            _host.Kill();
            _host.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
