/*
 * Maps the per-user roaming SQLite database to Entity Framework Core entities and decides how each
 * stored value is written as text. The constructor fills four readonly converter fields before
 * creating the schema, and OnModelCreating passes those same fields to the property mappings, so
 * they are set before the model is used. Dates in the account table use three encodings: en-US
 * formatted text, Unix time text with an empty string for no date, and plain Unix time text.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using DB.Client.Entity;
using DB.Data;
using DB.Data.Connection;
using BelnoZo.Branding;
using Utils.Helpers;

namespace DB.Client.Context
{
	using Account = Entity.Account;
	using Workspace = Entity.Workspace;

	public class ClientRoamingContext : BraberiaContext
	{
		/// <summary>
		/// The file sits in a brand-named folder under the user's roaming application data, apart
		/// from the local.db that ClientLocalContext places under local application data.
		/// </summary>
		private static string RoamingDatabaseLocation => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), BrandSettings.AppName, "roaming.db");
		private static SqliteInfo RoamingSqliteInfo => new SqliteInfo(RoamingDatabaseLocation);
		public ClientRoamingContext(SqliteInfo databaseInfo) : base(databaseInfo)
		{
			// Booleans are stored as the text False or True rather than as numbers.
			boolConverter = new BoolToStringConverter("False", "True");
			dateTimeTimeConverter = new ValueConverter<DateTime?, string>(v => StringTimeParse(v), v => DateTimeParse(v));
			// This converter has no fallback: reading calls double.Parse, so a column holding
			// empty or non-numeric text throws instead of yielding a date.
			dateTimeTimeStampTxtConverter = new ValueConverter<DateTime, string>(v => UnixTimeStamp.DateTimeToUnixTime(v).ToString(), v => UnixTimeStamp.UnixTimeToDateTime(double.Parse(v)));
			dateTimeStringTxtConverter = new ValueConverter<DateTime?, string>(v => SafeDateTimeString(v.Value), v => SafeDateTime(v));
			// The tables are created now that the converters exist, so DbSet queries find them.
			EnsureSchema();
		}
		/// <summary>
		/// Reads text written by StringTimeParse, so 03/14/2021 02:05:09 PM parses exactly to
		/// 14:05:09 on that day. Text in another shape falls back to the current culture's
		/// TryParse, and anything else returns null, including the empty string written for a null
		/// date.
		/// </summary>
		private DateTime? DateTimeParse(string value)
		{
			try
			{
				string format = "MM/dd/yyyy hh:mm:ss tt";
				if (DateTime.TryParseExact(value, format, new CultureInfo("en-US"), DateTimeStyles.None, out DateTime dtm))
					return dtm;
			}
			catch (Exception) { }
			if (DateTime.TryParse(value, out DateTime dt))
				return dt;
			return null;
		}

		private string StringTimeParse(DateTime? dt)
		{
			string format = "MM/dd/yyyy hh:mm:ss tt";
			return dt == null ? "" : dt.Value.ToString(format, new CultureInfo("en-US"));
		}

		/// <summary>
		/// Tries a date string first, then a number passed to UnixTimeToDateTime. The empty string
		/// written for DateTime.MinValue fails both, because double.Parse throws and the catch
		/// swallows it, so it reads back as null.
		/// </summary>
		private DateTime? SafeDateTime(string dt)
		{
			if (DateTime.TryParse(dt, out DateTime res))
			{
				return res;
			}
			try
			{
				return UnixTimeStamp.UnixTimeToDateTime(double.Parse(dt));
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// DateTime.MinValue is written as the empty string, so an unset date reads back as null
		/// through SafeDateTime rather than as a Unix time.
		/// </summary>
		private string SafeDateTimeString(DateTime dt)
		{
			if (DateTime.MinValue.Equals(dt)) return "";
			return Utils.Helpers.UnixTimeStamp.DateTimeToUnixTime(dt).ToString();
		}

		/// <summary>
		/// Opens the default roaming.db. The other constructor lets a caller open any SQLite file
		/// with the same mapping.
		/// </summary>
		public ClientRoamingContext() : this(RoamingSqliteInfo) { }

		private readonly BoolToStringConverter boolConverter;
		private readonly ValueConverter<DateTime?, string> dateTimeTimeConverter;
		private readonly ValueConverter<DateTime, string> dateTimeTimeStampTxtConverter;
		private readonly ValueConverter<DateTime?, string> dateTimeStringTxtConverter;

		public DbSet<Account> Accounts { get; set; }
		public DbSet<Workspace> Workspaces { get; set; }
		/// <summary>
		/// Settings, Permissions, SystemIgnores and UserIgnores get no table or column mapping in
		/// OnModelCreating.
		/// </summary>
		public DbSet<Setting> Settings { get; set; }
		public DbSet<Acl> Acls { get; set; }
		public DbSet<Permission> Permissions { get; set; }
		public DbSet<SystemIgnore> SystemIgnores { get; set; }
		public DbSet<UserIgnore> UserIgnores { get; set; }
		public DbSet<LocalReplica> LocalReplicas { get; set; }		

		/// <summary>
		/// Each Setup method configures a different entity, so their order among themselves has no
		/// effect. The base mapping runs after them.
		/// </summary>
		protected override void OnModelCreating(ModelBuilder modelBuilder)
		{
			SetupAccount(modelBuilder);
			SetupLocalReplica(modelBuilder);
			SetupWorkspace(modelBuilder);
			SetupAcl(modelBuilder);
			base.OnModelCreating(modelBuilder);
		}		

		private void SetupAccount(ModelBuilder modelBuilder)
		{
			modelBuilder.Entity<Account>().ToTable("account");
			modelBuilder.Entity<Account>()
			   .Property(a => a.Trial)
			   .HasColumnName("Trial")
			   .HasConversion(boolConverter);
			modelBuilder.Entity<Account>()
			   .Property(a => a.Confirmed)
			   .HasColumnName("Confirmed")
			   .HasConversion(boolConverter);
			modelBuilder.Entity<Account>()
			   .Property(a => a.AllowRememberPassword)
			   .HasColumnName("AllowRememberPassword")
			   .HasConversion(boolConverter);
			// Only this date uses the en-US formatted text form; the two below use Unix time text,
			// with an empty string for MinValue.
			modelBuilder.Entity<Account>()
			   .Property(a => a.ConfirmationExpiryDStamp)
			   .HasColumnName("ConfirmationExpiryDStamp")
			   .HasConversion(dateTimeTimeConverter);
			modelBuilder.Entity<Account>()
			   .Property(a => a.PasswordExpiryDstamp)
			   .HasColumnName("PasswordExpiryDstamp")
			   .HasConversion(dateTimeStringTxtConverter);
			// The TrialExpiryDate property is stored in a column named TrialExpiryDstamp, while
			// the other mappings keep the property name as the column name.
			modelBuilder.Entity<Account>()
				.Property(a => a.TrialExpiryDate)
				.HasColumnName("TrialExpiryDstamp")
				.HasConversion(dateTimeStringTxtConverter);
			modelBuilder.Entity<Account>()
			   .Property(a => a.CreationDstamp)
			   .HasColumnName("CreationDstamp")
			   .HasConversion(dateTimeTimeStampTxtConverter);
		}

		private void SetupLocalReplica(ModelBuilder modelBuilder)
		{
			modelBuilder.Entity<LocalReplica>().ToTable("localreplica");
			modelBuilder.Entity<LocalReplica>()
				.Property(lr => lr.CreationDstamp)
				.HasColumnName("CreationDstamp")
				.HasConversion(dateTimeTimeStampTxtConverter);
		}

		private void SetupWorkspace(ModelBuilder modelBuilder)
		{
			modelBuilder.Entity<Workspace>().ToTable("workspace");
			modelBuilder.Entity<Workspace>()
				.Property(w => w.CreationDstamp)
				.HasColumnName("CreationDstamp")
				.HasConversion(dateTimeTimeStampTxtConverter);
		}

		private void SetupAcl(ModelBuilder modelBuilder)
		{
			modelBuilder.Entity<Acl>().ToTable("acl");
			modelBuilder.Entity<Acl>()
				.Property(w => w.CreationDstamp)
				.HasColumnName("CreationDstamp")
				.HasConversion(dateTimeTimeStampTxtConverter);
		}
	}
}
