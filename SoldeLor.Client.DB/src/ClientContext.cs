/*
 * Configures an Entity Framework Core model that maps eight entity types onto named tables and
 * columns, using a context whose constructor argument goes straight to BraberiaContext. The
 * constructor builds value converters once per instance. OnModelCreating then runs one setup
 * method per table, and each names the table, names the columns and excludes computed properties.
 * Only the EventsToHandle and PathsToIndex mappings attach converters, so only there are enums and
 * booleans stored as text. The base class configuration runs after all local setup.
 */
using System;
using System.Linq.Expressions;
using DB.Data;
using DB.Data.Connection;
using IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SoldeLor.DB;
using SoldeLor.DB.Indexing;
using SoldeLor.DB.Models;

namespace SoldeLor.Client.DB
{
    /// <summary>
    /// Adds only the model mapping to BraberiaContext; the constructor argument is passed unchanged
    /// to the base constructor.
    /// </summary>
    public class ClientContext : BraberiaContext
    {

        #region Attribute

        /// <summary>
        /// Each converter writes an enum value as its member name via ToString and reads it back
        /// with Enum.Parse, so a member named X is stored as the text "X". Renaming an enum member
        /// therefore stops rows written before the rename from being read back. Only the
        /// EventsToHandle and PathsToIndex mappings use these fields.
        /// </summary>
        private readonly ValueConverter<NodeType, string> nodeTypeConverter;
        private readonly ValueConverter<EventType, string> eventTypeConverter;
        private readonly ValueConverter<SyncStatus, string> syncStatusConverter;
        private readonly ValueConverter<SyncPathType, string> syncPathTypeConverter;
        private readonly ValueConverter<SyncDirection, string> syncDirectionConverter;
        private readonly ValueConverter<RecursiveMode, string> recursiveModeConverter;

        /// <summary>
        /// Stores false as the text "False" and true as "True"; it is used for Revert and
        /// HighPriority on EventsToHandle and for IsRenameCandidate on PathsToIndex.
        /// </summary>
        private readonly BoolToStringConverter boolConverter;

        /// <summary>
        /// The converters are assigned here because OnModelCreating reads these fields when EF Core
        /// first builds the model, which happens after construction.
        /// </summary>
        public ClientContext(ISqlLiteInfo databaseInfo) : base(databaseInfo)
        {
            // map enums to string
            nodeTypeConverter = new ValueConverter<NodeType, string>(v => v.ToString(), v => (NodeType)Enum.Parse(typeof(NodeType), v));
            // This Enum.Parse overload is case-sensitive and throws on null or unmatched text, so
            // a stored value must match a member name exactly.
            eventTypeConverter = new ValueConverter<EventType, string>(v => v.ToString(), v => (EventType)Enum.Parse(typeof(EventType), v));
            syncStatusConverter = new ValueConverter<SyncStatus, string>(v => v.ToString(), v => (SyncStatus)Enum.Parse(typeof(SyncStatus), v));
            syncPathTypeConverter = new ValueConverter<SyncPathType, string>(v => v.ToString(), v => (SyncPathType)Enum.Parse(typeof(SyncPathType), v));
            syncDirectionConverter = new ValueConverter<SyncDirection, string>(v => v.ToString(), v => (SyncDirection)Enum.Parse(typeof(SyncDirection), v));
            recursiveModeConverter = new ValueConverter<RecursiveMode, string>(v => v.ToString(), v => (RecursiveMode)Enum.Parse(typeof(RecursiveMode), v));

            // map booleans to "False" / "True"
            boolConverter = new BoolToStringConverter("False", "True");
        }

        #endregion

        #region methods

        /// <summary>
        /// Each setup call configures a different entity, so their order among themselves does not
        /// matter. base.OnModelCreating comes last, so any configuration it applies to these same
        /// properties overrides the settings made here.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            SetupEvent(modelBuilder);
            SetupNode(modelBuilder);
            SetupSetting(modelBuilder);
            SetupIndexer(modelBuilder);
            SetupIgnoreEvents(modelBuilder);
            SetupFileSystemEvents(modelBuilder);
            SetupIndexPathsSystemEvents(modelBuilder);
            SetupEventToHandle(modelBuilder);

            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// No HasConversion is set on Event, so this method does not store its enum and boolean
        /// properties as text, unlike the columns of the same names on EventsToHandle.
        /// </summary>
        private void SetupEvent(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Event>().ToTable("Event");
            modelBuilder.Entity<Event>().Property(e => e.Path).HasColumnName("Path");
            modelBuilder.Entity<Event>().Property(e => e.NodeType).HasColumnName("NodeType");
            modelBuilder.Entity<Event>().Property(e => e.EventType).HasColumnName("EventType");
            modelBuilder.Entity<Event>().Property(e => e.Parent).HasColumnName("Parent");
            modelBuilder.Entity<Event>().Property(e => e.PathKey).HasColumnName("PathKey");
            modelBuilder.Entity<Event>().Property(e => e.HighPriority).HasColumnName("HighPriority");
            modelBuilder.Entity<Event>().Property(e => e.SyncStatus).HasColumnName("SyncStatus");
            modelBuilder.Entity<Event>().Property(e => e.SyncDirection).HasColumnName("SyncDirection");
            modelBuilder.Entity<Event>().Property(e => e.SyncType).HasColumnName("SyncType");
            modelBuilder.Entity<Event>().Property(e => e.RecursiveMode).HasColumnName("RecursiveMode");
            modelBuilder.Entity<Event>().Property(e => e.Revert).HasColumnName("Revert");

            // Ignored properties get no column and are never read or written. Event keeps
            // HighPriority and Revert but drops IsHighPriority and IsRevertEvent, while
            // EventsToHandle stores IsHighPriority itself in its HighPriority column.
            modelBuilder.Entity<Event>().Ignore(e => e.WorkspaceName);
            modelBuilder.Entity<Event>().Ignore(e => e.LocationId);
            modelBuilder.Entity<Event>().Ignore(e => e.IsHighPriority);
            modelBuilder.Entity<Event>().Ignore(e => e.IsRevertEvent);
        }

        /// <summary>
        /// Maps the twelve Node properties to columns of the same names, except WorkspaceName,
        /// which goes to a column spelled Workspacename; no converters are attached.
        /// </summary>
        private void SetupNode(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Node>().ToTable("Nodes");
            modelBuilder.Entity<Node>().Property(n => n.WorkspaceName).HasColumnName("Workspacename");
            modelBuilder.Entity<Node>().Property(n => n.Path).HasColumnName("Path");
            modelBuilder.Entity<Node>().Property(n => n.Hash).HasColumnName("Hash");
            modelBuilder.Entity<Node>().Property(n => n.Mtime).HasColumnName("Mtime");
            modelBuilder.Entity<Node>().Property(n => n.Ctime).HasColumnName("Ctime");
            modelBuilder.Entity<Node>().Property(n => n.Hidden).HasColumnName("Hidden");
            modelBuilder.Entity<Node>().Property(n => n.Size).HasColumnName("Size");
            modelBuilder.Entity<Node>().Property(n => n.Type).HasColumnName("Type");
            modelBuilder.Entity<Node>().Property(n => n.ReadOnly).HasColumnName("ReadOnly");
            modelBuilder.Entity<Node>().Property(n => n.Parent).HasColumnName("Parent");
            modelBuilder.Entity<Node>().Property(n => n.PathKey).HasColumnName("PathKey");
            modelBuilder.Entity<Node>().Property(n => n.ParentKey).HasColumnName("ParentKey");
        }

        private void SetupSetting(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Setting>().ToTable("Settings");
            modelBuilder.Entity<Setting>().Property(s => s.Name).HasColumnName("Name");
            modelBuilder.Entity<Setting>().Property(s => s.Value).HasColumnName("Value");
        }

        private void SetupIndexer(ModelBuilder modelBuilder)
        {
            // The entity is Index from SoldeLor.DB.Indexing; the table is IndexInfo.
            modelBuilder.Entity<Index>().ToTable("IndexInfo");
            modelBuilder.Entity<Index>().Property(s => s.RelativePath).HasColumnName("RelativePath");
            // The ParentPath property is stored in a column named Parent, the same column name the
            // other path tables use.
            modelBuilder.Entity<Index>().Property(s => s.ParentPath).HasColumnName("Parent");
            modelBuilder.Entity<Index>().Property(s => s.IndexType).HasColumnName("IndexType");
            modelBuilder.Entity<Index>().Property(s => s.IndexReason).HasColumnName("IndexReason");
            modelBuilder.Entity<Index>().Property(s => s.IndexSolution).HasColumnName("IndexSolution");
            modelBuilder.Entity<Index>().Property(s => s.NodeType).HasColumnName("NodeType");
            modelBuilder.Entity<Index>().Property(s => s.EventType).HasColumnName("EventType");
        }

        /// <summary>
        /// IgnoredEvent maps a subset of Event's columns: Path, PathKey, Parent, NodeType,
        /// EventType, SyncType, SyncDirection and Revert. This method gives it no HighPriority,
        /// SyncStatus or RecursiveMode column and no converters.
        /// </summary>
        private void SetupIgnoreEvents(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<IgnoredEvent>().ToTable("IgnoreEvents");
            modelBuilder.Entity<IgnoredEvent>().Property(s => s.Path).HasColumnName("Path");
            modelBuilder.Entity<IgnoredEvent>().Property(s => s.PathKey).HasColumnName("PathKey");
            modelBuilder.Entity<IgnoredEvent>().Property(s => s.Parent).HasColumnName("Parent");
            modelBuilder.Entity<IgnoredEvent>().Property(s => s.NodeType).HasColumnName("NodeType");
            modelBuilder.Entity<IgnoredEvent>().Property(s => s.EventType).HasColumnName("EventType");
            modelBuilder.Entity<IgnoredEvent>().Property(s => s.SyncType).HasColumnName("SyncType");
            modelBuilder.Entity<IgnoredEvent>().Property(s => s.SyncDirection).HasColumnName("SyncDirection");
            modelBuilder.Entity<IgnoredEvent>().Property(s => s.Revert).HasColumnName("Revert");
        }

        private void SetupFileSystemEvents(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<UnhandledFileSystemEvent>().ToTable("FileSystemEventsToHandle");
            modelBuilder.Entity<UnhandledFileSystemEvent>().Property(s => s.Path).HasColumnName("Path");
            modelBuilder.Entity<UnhandledFileSystemEvent>().Property(s => s.NodeType).HasColumnName("NodeType");
            modelBuilder.Entity<UnhandledFileSystemEvent>().Property(s => s.EventType).HasColumnName("EventType");
            modelBuilder.Entity<UnhandledFileSystemEvent>().Property(s => s.RenameCandidate).HasColumnName("RenameCandidate");
            modelBuilder.Entity<UnhandledFileSystemEvent>().Property(s => s.CreationTime).HasColumnName("CreationTime");

            // RenameCandidate is the persisted column, and IsRenameCandidate is excluded here. On
            // PathsToIndex, by contrast, a property named IsRenameCandidate is stored directly as
            // "True" or "False" text.
            modelBuilder.Entity<UnhandledFileSystemEvent>().Ignore(e => e.IsRenameCandidate);
        }

        private void SetupIndexPathsSystemEvents(ModelBuilder modelBuilder)
        {
            // These two converters are local because only PathsToIndex uses them. They follow the
            // same name-as-text scheme as the fields, and they are created only when the model is
            // built, not on each query.
            var indexPathTypeConverter = new ValueConverter<IndexPathType, string>(
                v => v.ToString(), v => (IndexPathType)Enum.Parse(typeof(IndexPathType), v));
            var replicaEventTypeConverter = new ValueConverter<ReplicaEventType, string>(
                v => v.ToString(), v => (ReplicaEventType)Enum.Parse(typeof(ReplicaEventType), v));

            modelBuilder.Entity<IndexPath>().ToTable("PathsToIndex");
            modelBuilder.Entity<IndexPath>().Property(s => s.Path).HasColumnName("Path");
            modelBuilder.Entity<IndexPath>().Property(s => s.Action).HasColumnName("Action").HasConversion(indexPathTypeConverter);
            modelBuilder.Entity<IndexPath>().Property(s => s.NodeType).HasColumnName("NodeType").HasConversion(nodeTypeConverter);
            // EventType here uses the ReplicaEventType converter rather than the EventType one, so
            // this EventType column and the one on EventsToHandle hold names from different enums.
            modelBuilder.Entity<IndexPath>().Property(s => s.EventType).HasColumnName("EventType").HasConversion(replicaEventTypeConverter);
            modelBuilder.Entity<IndexPath>().Property(s => s.SyncPathType).HasColumnName("SyncPathType").HasConversion(syncPathTypeConverter);
            modelBuilder.Entity<IndexPath>().Property(s => s.IsRenameCandidate).HasColumnName("IsRenameCandidate").HasConversion(boolConverter);
        }

        /// <summary>
        /// Every enum and boolean on EventsToHandle is stored as text. For example, a row with
        /// IsHighPriority true and Revert false is written with HighPriority "True" and Revert
        /// "False", and each enum is written as its member name.
        /// </summary>
        private void SetupEventToHandle(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<UnhandledEvent>().ToTable("EventsToHandle");
            modelBuilder.Entity<UnhandledEvent>().Property(e => e.Path).HasColumnName("Path");
            modelBuilder.Entity<UnhandledEvent>().Property(e => e.Parent).HasColumnName("Parent");
            modelBuilder.Entity<UnhandledEvent>().Property(e => e.PathKey).HasColumnName("PathKey");
            modelBuilder.Entity<UnhandledEvent>().Property(e => e.NodeType).HasColumnName("NodeType").HasConversion(nodeTypeConverter);
            modelBuilder.Entity<UnhandledEvent>().Property(e => e.EventType).HasColumnName("EventType").HasConversion(eventTypeConverter);
            modelBuilder.Entity<UnhandledEvent>().Property(e => e.SyncStatus).HasColumnName("SyncStatus").HasConversion(syncStatusConverter);
            modelBuilder.Entity<UnhandledEvent>().Property(e => e.SyncDirection).HasColumnName("SyncDirection").HasConversion(syncDirectionConverter);
            // SyncType is converted with the SyncPathType converter, the same one PathsToIndex
            // uses for its SyncPathType column.
            modelBuilder.Entity<UnhandledEvent>().Property(e => e.SyncType).HasColumnName("SyncType").HasConversion(syncPathTypeConverter);
            modelBuilder.Entity<UnhandledEvent>().Property(e => e.RecursiveMode).HasColumnName("RecursiveMode").HasConversion(recursiveModeConverter);
            modelBuilder.Entity<UnhandledEvent>().Property(e => e.Revert).HasColumnName("Revert").HasConversion(boolConverter);
            modelBuilder.Entity<UnhandledEvent>().Property(e => e.IsHighPriority).HasColumnName("HighPriority").HasConversion(boolConverter);
        }

        #endregion
    }
}
