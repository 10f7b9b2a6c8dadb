using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BelnoZo.Branding;
using DB.Client.UoW.Local;
using Logging;

namespace Client.Settings
{
    /// <summary>
    /// Settings kept in the local DB (LocalSettings, by name). A setting read for the first time
    /// is stored with its default; ApplyClientSettings stores what the controller sends.
    /// </summary>
    public class Settings : ISettings
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(Settings));

        private readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();

        public Guid LocationId => Guid.TryParse(Get(nameof(LocationId), () => Guid.NewGuid().ToString()), out Guid id) ? id : Guid.Empty;
        public string ClientVersion => typeof(Settings).Assembly.GetName().Version.ToString();
        public string LocationType => Get(nameof(LocationType), () => "Service");
        public string ComputerDescription => Get(nameof(ComputerDescription), () => Environment.MachineName);
        public string MessageFormat => Get(nameof(MessageFormat), () => "Json");
        public int PollInterval => Int(nameof(PollInterval), 30000);
        public Uri ApiUrl => new Uri(Get(nameof(ApiUrl), () => "http://127.0.0.1:8480/"));
        public string HostName => Get(nameof(HostName), () => "127.0.0.1");
        public int HostPort => Int(nameof(HostPort), 8481);
        public bool HostSecure => bool.TryParse(Get(nameof(HostSecure), () => bool.FalseString), out bool secure) && secure;
        public string LogDirectory => Get(nameof(LogDirectory), () => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BrandSettings.AppName, "Logs"));
        public string DorneVioLogFile => Get(nameof(DorneVioLogFile), () => Path.Combine(LogDirectory, "dornevio.log"));
        public int DefaultAutoSyncInterval => Int(nameof(DefaultAutoSyncInterval), 5);

        /// <summary>
        /// Every setting given is stored, also those this client does not read; a failure to
        /// store one is logged and the others are still stored.
        /// </summary>
        public void ApplyClientSettings(IEnumerable<Setting> settings)
        {
            foreach (var setting in settings)
            {
                try
                {
                    using (var uow = new ClientLocalUnitOfWork())
                    {
                        uow.LocalSettings.UpdateSettingByName(setting.Key, setting.Value);
                        uow.Complete();
                    }
                    values[setting.Key] = setting.Value;
                }
                catch (Exception ex)
                {
                    log.Error($"Storing setting {setting.Key} failed", ex);
                }
            }
        }

        private int Int(string name, int defaultValue)
        {
            return int.TryParse(Get(name, () => defaultValue.ToString(CultureInfo.InvariantCulture)), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)
                ? value : defaultValue;
        }

        /// <summary>
        /// The stored value, read once and then kept in memory; a missing one is stored with its
        /// default. When the DB cannot be used, the default is used without storing it.
        /// </summary>
        private string Get(string name, Func<string> defaultValue)
        {
            return values.GetOrAdd(name, n =>
            {
                var value = defaultValue();
                try
                {
                    using (var uow = new ClientLocalUnitOfWork())
                    {
                        value = uow.LocalSettings.GetOrUpdateSettingByName(n, value);
                        uow.Complete();
                    }
                }
                catch (Exception ex)
                {
                    log.Error($"Reading setting {n} failed", ex);
                }
                return value;
            });
        }
    }
}
