using System;
using System.Linq;
using DB.Client.UoW;
using ShellExtension.Data;

namespace BelnoZo.Business
{
    /// <summary>
    /// Client settings the shell database needs.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Where the client keeps the shell database; the extensions read it there.
        /// </summary>
        public static string ShellDBPath => ShellDatabase.DefaultPath;

        public static string ShellDBCreateScriptPath => ShellDatabase.DefaultCreateScriptPath;

        /// <summary>
        /// The AllowFolderSync setting of the roaming database; allowed when it is not set.
        /// </summary>
        public static bool AllowFolderSync
        {
            get
            {
                try
                {
                    using (var uow = new ClientRoamingUnitOfWork())
                    {
                        var setting = uow.Settings.Find(s => s.Name == "AllowFolderSync").FirstOrDefault();
                        return setting == null || !bool.TryParse(setting.Value, out bool allow) || allow;
                    }
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }
    }
}
