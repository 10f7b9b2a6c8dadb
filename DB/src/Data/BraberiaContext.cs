using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using DB.Data.Connection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Utils.Attributes;

namespace DB.Data
{
    /// <summary>
    /// Base context of every SQLite store. Subclasses map their entities and call
    /// base.OnModelCreating last, so the rules here only add to what they configured: string keys
    /// get a generated GUID when left empty, and DateTime columns marked with [DateTimeKind] are
    /// read back with that kind. The schema is created from the mappings the first time a file is
    /// used (not in the constructor: subclasses build their converters after it).
    /// </summary>
    public class BraberiaContext : DbContext, IBraberiaContext
    {
        private static readonly ConcurrentDictionary<string, bool> createdSchemas = new ConcurrentDictionary<string, bool>();

        private bool schemaChecked;

        protected ISqlLiteInfo DatabaseInfo { get; private set; }

        public BraberiaContext(ISqlLiteInfo databaseInfo)
        {
            DatabaseInfo = databaseInfo;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseSqlite(DatabaseInfo.ConnectionString);
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (var entityType in modelBuilder.Model.GetEntityTypes().ToList())
            {
                // EF Core 3 no longer generates string keys on Add; entities added without an ID
                // get a new GUID string as before.
                var key = entityType.FindPrimaryKey();
                if (key != null && key.Properties.Count == 1 && key.Properties[0].ClrType == typeof(string))
                {
                    modelBuilder.Entity(entityType.ClrType).Property(key.Properties[0].Name).ValueGeneratedOnAdd();
                }

                foreach (var property in entityType.GetProperties().ToList())
                {
                    if (property.PropertyInfo == null || property.GetValueConverter() != null) continue;
                    var kindAttribute = property.PropertyInfo.GetCustomAttribute<DateTimeKindAttribute>();
                    if (kindAttribute == null) continue;
                    DateTimeKind kind = kindAttribute.Kind;
                    if (property.ClrType == typeof(DateTime))
                    {
                        property.SetValueConverter(new ValueConverter<DateTime, DateTime>(v => v, v => DateTime.SpecifyKind(v, kind)));
                    }
                    else if (property.ClrType == typeof(DateTime?))
                    {
                        property.SetValueConverter(new ValueConverter<DateTime?, DateTime?>(v => v, v => v.HasValue ? DateTime.SpecifyKind(v.Value, kind) : v));
                    }
                }
            }
            base.OnModelCreating(modelBuilder);
        }

        public override DbSet<TEntity> Set<TEntity>()
        {
            EnsureSchema();
            return base.Set<TEntity>();
        }

        public override int SaveChanges()
        {
            EnsureSchema();
            return base.SaveChanges();
        }

        public int ExecuteSqlCommand(string sql, params object[] parameters)
        {
            EnsureSchema();
            return Database.ExecuteSqlRaw(sql, parameters);
        }

        /// <summary>
        /// Creates the folder and the tables of this context once per file and process, and again
        /// when the file was deleted since; an existing file with tables is left as it is.
        /// </summary>
        protected void EnsureSchema()
        {
            if (schemaChecked) return;
            string schemaKey = GetType().FullName + "|" + DatabaseInfo.FilePath;
            bool fileExists = File.Exists(DatabaseInfo.FilePath);
            if (fileExists && createdSchemas.ContainsKey(schemaKey)) { schemaChecked = true; return; }
            lock (createdSchemas)
            {
                if (File.Exists(DatabaseInfo.FilePath) && createdSchemas.ContainsKey(schemaKey)) { schemaChecked = true; return; }
                string directory = Path.GetDirectoryName(Path.GetFullPath(DatabaseInfo.FilePath));
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                Database.EnsureCreated();
                createdSchemas[schemaKey] = true;
                schemaChecked = true;
            }
        }
    }
}
