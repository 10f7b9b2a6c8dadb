using System;
using System.IO;
using System.Linq;
using System.Threading;
using Client.Vault.Dashboard;
using Ignores;
using Logging;
using ShellExtension.Data;

namespace Shell
{
    /// <summary>
    /// Carries out the menu actions the shell extensions leave in the requests file: the ignore
    /// items change the user ignores of the folder's vault, and the shell database follows. The
    /// other actions need the product's server and are only logged.
    /// </summary>
    internal class ShellRequests : IDisposable
    {
        static readonly ILog log = LogManager.GetClassLogger(typeof(ShellRequests));

        readonly DBWriter dbWriter;
        readonly Timer timer;
        readonly object processLock = new object();

        public ShellRequests(DBWriter pDBWriter)
        {
            dbWriter = pDBWriter;
            // Looks for requests every second, the first time at once.
            timer = new Timer(s => Process(), null, 0, 1000);
        }

        internal void Process()
        {
            lock (processLock)
            {
                try
                {
                    // The file is moved away before it is read, so lines the extensions append
                    // meanwhile go to a new file; a write begun just before the move is given a
                    // moment to end. While an extension has the file open the move fails on
                    // Windows, and the next round takes it.
                    var path = ShellDatabase.RequestsPath;
                    var taken = path + ".processing";
                    if (!File.Exists(path))
                    {
                        return;
                    }
                    File.Delete(taken);
                    File.Move(path, taken);
                    Thread.Sleep(100);
                    var ignoresChanged = false;
                    foreach (var request in File.ReadAllLines(taken).Select(l => l.Split('\t')).Where(r => r.Length == 3))
                    {
                        ignoresChanged |= Execute(request[0], request[1], request[2]);
                    }
                    File.Delete(taken);
                    if (ignoresChanged)
                    {
                        dbWriter.SetIgnores();
                    }
                }
                catch (Exception exception)
                {
                    log.Error("Shell requests failed", exception);
                }
            }
        }

        /// <summary>
        /// Runs one request; true when it changed a user ignore.
        /// </summary>
        bool Execute(string pAction, string pWorkspaceName, string pRelativePath)
        {
            var ignores = VaultManager.GetAll().FirstOrDefault(v => v.Name == pWorkspaceName)?.Ignores;
            switch (pAction)
            {
                case "AddIgnore" when ignores != null:
                    log.Info(string.Format("Shell: ignore [{0}] in {1}", pRelativePath, pWorkspaceName));
                    return ignores.AddUserIgnore(pRelativePath, UserIgnoreType.permanent, UnisonIgnoreType.partial, true);
                case "RemoveIgnore" when ignores != null:
                    log.Info(string.Format("Shell: stop ignoring [{0}] in {1}", pRelativePath, pWorkspaceName));
                    return ignores.RemoveUserIgnore(pRelativePath);
                default:
                    log.Warn(string.Format("Shell: {0} for [{1}] in {2} is not available here", pAction, pRelativePath, pWorkspaceName));
                    return false;
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
