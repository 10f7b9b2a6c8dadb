// Command line of the controller stand-in (stands in for the product's controller and storage
// API servers; not product code). See README.md, section "Controller stand-in".
using System;
using System.Linq;
using System.Threading;
using Encryption;

namespace SoldeLor.Stubs.Controller
{
    public static class Program
    {
        const string Usage =
@"SoldeLor.Controller [--store FILE] VERB ...
  serve                                   answer on http://127.0.0.1:<port>/ until Ctrl+C
  port N                                  set the port (default 8480)
  add-account EMAIL PASSWORD [USERNAME]   add an account, or change its password
                                          (its clients get an UpdatePassword notice)
  add-workspace NAME LABEL OWNER_EMAIL [STORAGE_API_URL]
                                          add a workspace (file server); the owner gets ReadAndWrite
                                          on it and a NewWorkspace notice
  grant EMAIL WORKSPACE PATH ACCESS [STATUS]
                                          set a permission (ACCESS: NoAccess|Read|ReadAndWrite,
                                          STATUS: User|LoggedOff|Everyone; PATH """" is the root;
                                          the account gets an UpdateWorkspace notice)
  set KEY VALUE                           set a client setting answered to GetSettings
  notice EMAIL TYPE [KEY=VALUE ...]       queue a pipe notice (UpdatePassword, StartAccountTrial,
                                          EndAccountTrial, AccountConfirmed, UpdateAccountInfo,
                                          UpdateSettings, UpdateWorkspace, NewWorkspace,
                                          DeleteLocalWorkspace, UpdateUserList); for UpdateSettings
                                          the pairs are the settings
  show                                    print the store
The store is --store FILE, else $SOLDELOR_CONTROLLER_STORE, else ~/.soldelor-controller/store.json.";

        public static int Main(string[] args)
        {
            var store = ControllerStore.DefaultPath;
            if (args.Length >= 2 && args[0] == "--store")
            {
                store = args[1];
                args = args.Skip(2).ToArray();
            }

            try
            {
                return Run(store, args);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        public static int Run(string store, string[] args)
        {
            var verb = args.Length == 0 ? "serve" : args[0];
            string Arg(int i, string fallback = null) => args.Length > i ? args[i] : fallback ?? throw new ArgumentException(Usage);

            switch (verb)
            {
                case "serve":
                    using (var server = new ControllerServer(store))
                    {
                        server.Start();
                        Console.WriteLine($"Controller stand-in on http://127.0.0.1:{server.Port}/ (store {store})");
                        var quit = new ManualResetEvent(false);
                        Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
                        quit.WaitOne();
                    }
                    return 0;
                case "port":
                    ControllerStore.Change(store, s => s.Port = int.Parse(Arg(1)));
                    return 0;
                case "add-account":
                    ControllerStore.Change(store, s => AddAccount(s, Arg(1), Arg(2), Arg(3, Arg(1).Split('@')[0])));
                    return 0;
                case "add-workspace":
                    ControllerStore.Change(store, s => AddWorkspace(s, Arg(1), Arg(2), Arg(3), Arg(4, $"http://127.0.0.1:{s.Port}/")));
                    return 0;
                case "grant":
                    ControllerStore.Change(store, s => Grant(s, Arg(1), Arg(2), Arg(3), Arg(4), Arg(5, "User")));
                    return 0;
                case "set":
                    ControllerStore.Change(store, s => s.Settings[Arg(1)] = Arg(2));
                    return 0;
                case "notice":
                    ControllerStore.Change(store, s => Notice(s, Arg(1), Arg(2), args.Skip(3).ToArray()));
                    return 0;
                case "show":
                    Console.WriteLine(System.IO.File.Exists(store) ? System.IO.File.ReadAllText(store) : "{}");
                    return 0;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }

        public static StoredAccount AddAccount(ControllerStore s, string email, string password, string serverUserName)
        {
            var account = s.FindAccount(email);
            var changed = account != null;
            if (account == null)
                s.Accounts.Add(account = new StoredAccount { Email = email, ServerUserName = serverUserName });

            account.PasswordHash = ControllerStore.Hash(password);
            // The client opens the certificate with ShortMD5 of the password and compares
            // ShortMD5 of the stored base64 PFX with the hash.
            account.SSLTunnelCert = CertificateMaker.Make(email, Crypter.ShortMD5(password));
            account.SSLTunnelCertHash = account.SSLTunnelCert == "" ? "" : Crypter.ShortMD5(account.SSLTunnelCert);
            // Issued tokens stay valid, so the account's clients still poll and learn of it.
            if (changed)
                Notice(s, email, "UpdatePassword", new[] { "SSLTunnelCertificate=" + account.SSLTunnelCert });
            return account;
        }

        public static StoredWorkspace AddWorkspace(ControllerStore s, string name, string label, string ownerEmail, string storageApiUrl)
        {
            if (s.FindAccount(ownerEmail) == null)
                throw new ArgumentException($"No account {ownerEmail}");

            var workspace = s.FindWorkspace(name);
            if (workspace == null)
                s.Workspaces.Add(workspace = new StoredWorkspace { Name = name });

            workspace.Label = label;
            workspace.OwnerEmail = ownerEmail;
            workspace.StorageApiUrl = storageApiUrl;
            workspace.WebDAVUrl = storageApiUrl;
            Grant(s, ownerEmail, name, "", "ReadAndWrite", "User");
            Notice(s, ownerEmail, "NewWorkspace", new[] { "WorkspaceName=" + name });
            return workspace;
        }

        public static StoredPermission Grant(ControllerStore s, string email, string workspace, string path, string access, string status)
        {
            if (s.FindWorkspace(workspace) == null)
                throw new ArgumentException($"No workspace {workspace}");

            var permission = s.Permissions.FirstOrDefault(p =>
                string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(p.Workspace, workspace, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(p.Path, path, StringComparison.OrdinalIgnoreCase));
            if (permission == null)
                s.Permissions.Add(permission = new StoredPermission { Email = email, Workspace = workspace, Path = path });

            permission.Access = access;
            permission.Status = status;
            // The account's clients learn of it at their next poll.
            Notice(s, email, "UpdateWorkspace", new[] { "WorkspaceName=" + workspace });
            return permission;
        }

        public static PendingNotice Notice(ControllerStore s, string email, string type, string[] pairs)
        {
            if (s.FindAccount(email) == null)
                throw new ArgumentException($"No account {email}");

            var notice = new PendingNotice { Email = email, Type = type };
            foreach (var pair in pairs.Select(p => p.Split(new[] { '=' }, 2)))
            {
                if (type == "UpdateSettings")
                    notice.Settings[pair[0]] = pair.Length > 1 ? pair[1] : "";
                else
                    notice.Fields[pair[0]] = pair.Length > 1 ? pair[1] : "";
            }
            s.Notices.Add(notice);
            return notice;
        }
    }
}
