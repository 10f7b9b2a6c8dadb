// Stand-in for the storage of the product's controller server (accounts, workspaces = file servers,
// permissions, client settings, issued tokens and pending pipe notices). Not product code.
//
// The store is one JSON file. Other processes may read it: the sync-server stand-in accepts a
// WebSocket Auth only for a token listed under "Tokens" (Token, Email, ServerUserName, Issued as
// Unix seconds). Writes go to a temporary file that is then renamed over the store, so a reader
// never sees half a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace SoldeLor.Stubs.Controller
{
    public class StoredAccount
    {
        public string Email;
        public string ServerUserName;
        /// <summary>SHA-256 (hex) of the password; the plain password is never stored.</summary>
        public string PasswordHash;
        public string FirstName = "";
        public string LastName = "";
        public bool IsTrial;
        public long? TrialExpiryDstamp;
        public bool Confirmed = true;
        public long? ConfirmationExpiryDstamp;
        public long? PasswordExpiryDstamp;
        public string TwoFactorSecret = "";
        /// <summary>Base64 PFX of the account's client certificate, or "" for none.</summary>
        public string SSLTunnelCert = "";
        public string SSLTunnelCertHash = "";
    }

    public class StoredWorkspace
    {
        public string Name;
        public string Label;
        public string OwnerEmail;
        public string StorageApiUrl;
        public string WebDAVUrl;
        public string InstallStatus = "Installed";
        public int Quota = 1024;
        public int QuotaWarningLevel = 512;
        public bool SendUserList = true;
        public bool OpenEmail2Folder = true;
    }

    public class StoredPermission
    {
        public string Email;
        public string Workspace;
        public string Path = "";
        public string Access;
        public string Status;
        public bool AllowInvite;
        public bool AllowFolderLink;
        public bool AllowWidget;
        public bool AllowEmail2Folder;
    }

    public class IssuedToken
    {
        public string Token;
        public string Email;
        public string ServerUserName;
        public long Issued;
    }

    /// <summary>
    /// A notice waiting for an account; handed out once by GetPipeMessages, then removed.
    /// Fields become child elements of the PipeMessage (e.g. TrialExpiryDstamp, WorkspaceName);
    /// Settings is used by UpdateSettings.
    /// </summary>
    public class PendingNotice
    {
        public string Email;
        public string Type;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public Dictionary<string, string> Settings = new Dictionary<string, string>();
    }

    public class ControllerStore
    {
        /// <summary>Port the stand-in listens on, on 127.0.0.1.</summary>
        public int Port = 8480;
        /// <summary>Client settings answered to GetSettings (key/value).</summary>
        public Dictionary<string, string> Settings = new Dictionary<string, string>();
        public List<StoredAccount> Accounts = new List<StoredAccount>();
        public List<StoredWorkspace> Workspaces = new List<StoredWorkspace>();
        public List<StoredPermission> Permissions = new List<StoredPermission>();
        public List<IssuedToken> Tokens = new List<IssuedToken>();
        public List<PendingNotice> Notices = new List<PendingNotice>();
        /// <summary>Moves asked of the storage API (Mv), oldest first.</summary>
        public List<Dictionary<string, string>> Moves = new List<Dictionary<string, string>>();

        /// <summary>
        /// The store file: the SOLDELOR_CONTROLLER_STORE variable, else
        /// ~/.soldelor-controller/store.json.
        /// </summary>
        public static string DefaultPath =>
            Environment.GetEnvironmentVariable("SOLDELOR_CONTROLLER_STORE") is string p && p != ""
                ? p
                : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".soldelor-controller", "store.json");

        private static readonly object fileLock = new object();

        public static ControllerStore Load(string path)
        {
            lock (fileLock)
            {
                if (!File.Exists(path))
                    return new ControllerStore();

                return JsonConvert.DeserializeObject<ControllerStore>(File.ReadAllText(path)) ?? new ControllerStore();
            }
        }

        public void Save(string path)
        {
            lock (fileLock)
            {
                var dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
                Directory.CreateDirectory(dir);
                var tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(this, Formatting.Indented));
                if (File.Exists(path))
                    File.Replace(tmp, path, null);
                else
                    File.Move(tmp, path);
            }
        }

        /// <summary>
        /// Loads, changes and saves the store in one step of this process.
        /// </summary>
        public static T Change<T>(string path, Func<ControllerStore, T> change)
        {
            lock (fileLock)
            {
                var store = Load(path);
                var result = change(store);
                store.Save(path);
                return result;
            }
        }

        public static string Hash(string password)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")).Select(b => b.ToString("x2")));
        }

        public StoredAccount FindAccount(string email) =>
            Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

        public StoredAccount FindByToken(string token)
        {
            var issued = Tokens.FirstOrDefault(t => !string.IsNullOrEmpty(token) && t.Token == token);
            return issued == null ? null : FindAccount(issued.Email);
        }

        public StoredWorkspace FindWorkspace(string name) =>
            Workspaces.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
