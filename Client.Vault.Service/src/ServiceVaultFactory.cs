/*
 * Builds service vaults from vault descriptors, giving each one the Windows filesystem, sync
 * settings, accounts and sync scheduler that the constructor sets up once and every Create call
 * reuses. The scheduler is read from the service syncer once, at construction.
 */
using Client.Accounts;
using Client.Settings;
using IO.filesystem;
using IO.filesystem.Settings;
using IO.filesystem.windows;
using IO.filesystem.windows.Settings;
using BelnoZo.Branding;
using SoldeLor;
using SoldeLor.Syncing.Scheduling;
using SoldeLor.Syncing.Service;
using System;
using System.Runtime.CompilerServices;
using System.IO;

namespace Client.Vault.Service
{
    public class ServiceVaultFactory<IVaultType> : global::Vault.IVaultFactory<IVaultType>
        where IVaultType : class, IServiceVault
    {
        IFilesystem filesystem;
        IFilesystemSyncSettings filesystemSyncSettings;
        IClientAccounts accounts;
        ISettings settings;
        ISyncScheduler<SoldeLor.Client.Syncing.IClientSyncInfo> syncScheduler;

        public ServiceVaultFactory(IClientAccounts accounts, ISettings settings, IServiceSyncer serviceSyncer)
        {
            WindowsFilesystem.Initialize();

            filesystem = new WindowsFilesystem();
            filesystemSyncSettings = new WindowsFilesystemSyncSettings();

            this.settings = settings;
            this.accounts = accounts;
            this.syncScheduler = serviceSyncer.SyncScheduler;
        }

        public IVaultType Create(global::Vault.VaultDescriptor desc)
        {
            // The per-user local application data folder joined with the brand's app name,
            // recomputed on every call.
            var dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BrandSettings.AppName);

            // The location id and client version are passed as strings. Because of the "as" cast,
            // the result is null if ServiceVault is not an IVaultType.
            return new ServiceVault(
                desc, syncScheduler, accounts, filesystem, filesystemSyncSettings, dataPath,
                settings.LocationId.ToString(),
                settings.ClientVersion.ToString()) as IVaultType;
        }
    }
}
