using Microsoft.EntityFrameworkCore;

namespace ShellExtension.Data
{
    /// <summary>
    /// Context on the shell database; the Windows writer opens a new one per call. Init must run
    /// once before the first context is created.
    /// </summary>
    public class ShellDataContext : DbContext
    {
        static string strDBPath;

        public static string DBPath => strDBPath;

        public static void Init(string pDBPath, string pCreateScriptPath)
        {
            ShellDatabase.Create(pDBPath, pCreateScriptPath);
            strDBPath = pDBPath;
        }

        /// <summary>
        /// Empties the database when the client ends.
        /// </summary>
        public static void CleanUp()
        {
            ShellDatabase.Clear(strDBPath);
        }

        public DbSet<ShellSetting> ShellSetting { get; set; }
        public DbSet<Workspace> Workspace { get; set; }
        public DbSet<PathStatus> PathStatus { get; set; }
        public DbSet<Ignore> Ignore { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(ShellDatabase.ConnectionString(strDBPath));
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            ShellDatabase.MapTables(modelBuilder);
        }
    }
}
