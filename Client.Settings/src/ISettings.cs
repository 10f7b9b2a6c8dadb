using System;
using System.Collections.Generic;

namespace Client.Settings
{
    /// <summary>
    /// The client's settings: kept on this machine, and replaced by the ones the controller sends
    /// (ApplyClientSettings), which are kept too, so a later start begins with them.
    /// </summary>
    public interface ISettings
    {
        /// <summary>This installation's ID, made once on the first start.</summary>
        Guid LocationId { get; }
        string ClientVersion { get; }
        string LocationType { get; }
        string ComputerDescription { get; }
        /// <summary>Serialization of the sync messages.</summary>
        string MessageFormat { get; }
        /// <summary>Milliseconds between two polls of the controller's notices.</summary>
        int PollInterval { get; }
        /// <summary>The controller's address.</summary>
        Uri ApiUrl { get; }
        /// <summary>The sync server's host, and the port of its WebSocket.</summary>
        string HostName { get; }
        int HostPort { get; }
        /// <summary>True for wss (TLS), false for ws.</summary>
        bool HostSecure { get; }
        string LogDirectory { get; }
        string DorneVioLogFile { get; }
        /// <summary>Minutes between two timed syncs of a new workspace.</summary>
        int DefaultAutoSyncInterval { get; }

        void ApplyClientSettings(IEnumerable<Setting> settings);
    }

    /// <summary>
    /// One setting by name, as the controller sends it.
    /// </summary>
    public class Setting
    {
        public string Key { get; private set; }
        public string Value { get; private set; }

        public Setting(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
