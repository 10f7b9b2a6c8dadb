using System;
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using BelnoZo.Branding;

namespace ShellExtension.Data
{
    /// <summary>
    /// The one SQLite shell database that the client writes and the shell extensions read: where it
    /// lives, how it is created from its script and how its rows are cleared.
    /// </summary>
    public static class ShellDatabase
    {
        static readonly string[] Tables = { "ShellSetting", "Workspace", "PathStatus", "Ignore" };

        static string strPath;

        /// <summary>
        /// Location, unless set, under the local application-data folder of the brand, so the
        /// client and the extensions in the explorer process find the same file.
        /// </summary>
        public static string DefaultPath
        {
            get { return strPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BrandSettings.AppName, "shell.db"); }
            set { strPath = value; }
        }

        /// <summary>
        /// The file where the shell extensions leave menu actions for the client, beside the
        /// database.
        /// </summary>
        public static string RequestsPath => Path.Combine(Path.GetDirectoryName(DefaultPath), "shell.requests");

        /// <summary>
        /// The create script that ships next to this assembly (where it was loaded from, also when
        /// the runner runs a shadow copy).
        /// </summary>
        public static string DefaultCreateScriptPath => Path.Combine(Path.GetDirectoryName(new Uri(typeof(ShellDatabase).Assembly.CodeBase).LocalPath), "ShellDB.sql");

        public static string ConnectionString(string pDBPath)
        {
            return new SqliteConnectionStringBuilder { DataSource = pDBPath }.ToString();
        }

        /// <summary>
        /// Creates the database and its tables from the script and empties them: the client
        /// writes its whole state after each start.
        /// </summary>
        internal static void Create(string pDBPath, string pCreateScriptPath)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(pDBPath));
            Directory.CreateDirectory(dir);
            var script = File.ReadAllText(pCreateScriptPath);
            using (var connection = new SqliteConnection(ConnectionString(pDBPath)))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = script;
                    cmd.ExecuteNonQuery();
                }
            }
            Clear(pDBPath);
        }

        /// <summary>
        /// Removes every row, so the extensions show nothing for a client that is not running.
        /// </summary>
        internal static void Clear(string pDBPath)
        {
            if (string.IsNullOrEmpty(pDBPath) || !File.Exists(pDBPath))
            {
                return;
            }
            using (var connection = new SqliteConnection(ConnectionString(pDBPath)))
            {
                connection.Open();
                foreach (var table in Tables)
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM " + table;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        internal static void MapTables(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ShellSetting>().ToTable("ShellSetting").HasKey(s => s.Name);
            modelBuilder.Entity<Workspace>().ToTable("Workspace").HasKey(w => w.Name);
            modelBuilder.Entity<PathStatus>().ToTable("PathStatus").HasKey(p => p.ID);
            modelBuilder.Entity<Ignore>().ToTable("Ignore").HasKey(i => i.ID);
        }
    }
}
