/*
 * Maps the per-machine local SQLite database, local.db under local application data, to Entity
 * Framework Core entities beside the roaming store. The constructor assigns the converters before
 * creating the schema. OnModelCreating then gives the Unix time converter to the Acl and Account
 * creation dates. Workspaces, LocalReplicas and LocalSettings get no mapping here.
 */
using System;
using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using DB.Client.Entity.Local;
using DB.Data;
using DB.Data.Connection;
using Encryption;
using BelnoZo.Branding;
using Utils.Helpers;

namespace DB.Client.Context.Local
{
	using Account = Entity.Local.Account;
	using Workspace = Entity.Local.Workspace;

	public class ClientLocalContext : BraberiaContext
	{
		private static string LocalDatabaseLocation => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BrandSettings.AppName, "local.db");
		private static SqliteInfo LocalSqliteInfo => new SqliteInfo(LocalDatabaseLocation);

		public ClientLocalContext(SqliteInfo databaseInfo) : base(databaseInfo)
		{
			// Dates are stored as Unix time text. Reading uses double.Parse, so empty or
			// non-numeric text in these columns throws.
			dateTimeTimeStampTxtConverter = new ValueConverter<DateTime, string>(v => UnixTimeStamp.DateTimeToUnixTime(v).ToString(), v => UnixTimeStamp.UnixTimeToDateTime(double.Parse(v)));
			encryptionConverter = new ValueConverter<string, string>(v => Crypter.encryptWithOSCredential(v), v => Crypter.decryptWithOSCredential(v));
			// The tables are created now that the converters exist, so DbSet queries find them.
			EnsureSchema();
		}
		/// <summary>
		/// Opens the default local.db path.
		/// </summary>
		public ClientLocalContext() : this(LocalSqliteInfo) { }

		private readonly ValueConverter<DateTime, string> dateTimeTimeStampTxtConverter;
		private readonly ValueConverter<string, string> encryptionConverter;

		public DbSet<Account> Accounts { get; set; }
		public DbSet<Workspace> Workspaces { get; set; }
		public DbSet<Acl> Acls { get; set; }
		public DbSet<LocalReplica> LocalReplicas { get; set; }
		public DbSet<LocalSetting> LocalSettings { get; set; }
		

		protected override void OnModelCreating(ModelBuilder modelBuilder)
		{
			SetupAcl(modelBuilder);
			SetupAccount(modelBuilder);
			base.OnModelCreating(modelBuilder);		
		}

		/// <summary>
		/// The Acl creation date is read from a column named LocalCreationDstamp, while the roaming
		/// context maps the same property to CreationDstamp.
		/// </summary>
		private void SetupAcl(ModelBuilder modelBuilder)
		{
			modelBuilder.Entity<Acl>().ToTable("acl");
			modelBuilder.Entity<Acl>()
				.Property(w => w.CreationDstamp)
				.HasColumnName("LocalCreationDstamp")
				.HasConversion(dateTimeTimeStampTxtConverter);
		}

		private void SetupAccount(ModelBuilder modelBuilder)
		{
			modelBuilder.Entity<Account>().ToTable("account");
			modelBuilder.Entity<Account>()
				.Property(a => a.LocalCreationDstamp)
				.HasColumnName("LocalCreationDstamp")
				.HasConversion(dateTimeTimeStampTxtConverter);
		}
	}
}
