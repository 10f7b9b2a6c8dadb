/*
 * Gives an EF Core context on the SQLite shell database as one lazily created shared instance
 * guarded by a lock. Init creates and empties the database and drops any existing instance, so the
 * next Instance access builds a context on the new path. CleanUp disposes the instance and removes
 * every row.
 */
using Microsoft.EntityFrameworkCore;

namespace ShellExtension.Data
{
    /// <summary>
    /// Context on the same shell database for the other platforms, where the writer shares one
    /// instance.
    /// </summary>
    public class ShellDataContextOSX : DbContext
    {
        static string strDBPath;
        static ShellDataContextOSX objInstance;
        static readonly object instanceLock = new object();

        public static ShellDataContextOSX Instance
        {
            get
            {
                lock (instanceLock)
                {
                    // Built on first access after Init or CleanUp; the lock keeps two threads from
                    // creating two instances.
                    return objInstance ?? (objInstance = new ShellDataContextOSX());
                }
            }
        }

        public static void Init(string pDBPath, string pCreateScriptPath)
        {
            ShellDatabase.Create(pDBPath, pCreateScriptPath);
            lock (instanceLock)
            {
                strDBPath = pDBPath;
                // A disposed context cannot be used again, so callers must take Instance anew
                // after Init.
                objInstance?.Dispose();
                objInstance = null;
            }
        }

        /// <summary>
        /// Drops the shared instance and empties the database when the client ends.
        /// </summary>
        public static void CleanUp()
        {
            lock (instanceLock)
            {
                objInstance?.Dispose();
                objInstance = null;
            }
            // Runs outside the lock; Clear returns at once when the path is unset or the file is
            // missing.
            ShellDatabase.Clear(strDBPath);
        }

        public DbSet<ShellSetting> ShellSettings { get; set; }
        public DbSet<Workspace> Workspaces { get; set; }
        public DbSet<PathStatus> PathStatuses { get; set; }
        public DbSet<Ignore> Ignores { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Reads the path stored by the latest Init.
            optionsBuilder.UseSqlite(ShellDatabase.ConnectionString(strDBPath));
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            ShellDatabase.MapTables(modelBuilder);
        }
    }
}
