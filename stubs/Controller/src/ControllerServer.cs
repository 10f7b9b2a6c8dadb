// Stand-in for the product's controller server and its storage API (which can't be had). Not
// product code. It answers the way the client's API assembly (API) asks: one URL, a form POST
// whose "Task" field names the request, and an XML <Response> with <Status> (Success|Error),
// <Message> and the task's payload. Every answer comes from the store file (ControllerStore),
// read again for each request, so accounts and workspaces added from the command line while it
// runs are seen at once.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace SoldeLor.Stubs.Controller
{
    public class ControllerServer : IDisposable
    {
        private readonly string storePath;
        private HttpListener listener;
        private Thread thread;

        public int Port { get; private set; }

        public ControllerServer(string storePath)
        {
            this.storePath = storePath;
        }

        /// <summary>
        /// Listens on http://127.0.0.1:&lt;Port from the store&gt;/ until Stop.
        /// </summary>
        public void Start()
        {
            Port = ControllerStore.Load(storePath).Port;
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true, Name = "controller stand-in" };
            thread.Start();
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch (Exception) { }
            listener = null;
        }

        public void Dispose() => Stop();

        private void Listen()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext context;
                try { context = l.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            XElement reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var form = HttpUtility.ParseQueryString(body);
                if (form["Task"] == null)
                    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {context.Request.HttpMethod} {context.Request.Url} without a Task");
                reply = Handle(form);
            }
            catch (Exception ex)
            {
                reply = Error(ex.Message);
            }

            var bytes = Encoding.UTF8.GetBytes(reply.ToString());
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// Answers one task from the store.
        /// </summary>
        public XElement Handle(NameValueCollection form)
        {
            var task = form["Task"];
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {task} {form["Email"]}");
            return ControllerStore.Change(storePath, store =>
            {
                if (task == "Logon")
                    return Logon(store, form["Email"], form["Password"]);
                // Asked at start-up, before any logon.
                if (task == "GetSettings")
                    return Success(Settings(store.Settings));

                var account = store.FindByToken(form["Token"]);
                if (account == null)
                    return Error("Invalid token");

                switch (task)
                {
                    case "GetPermissions": return GetPermissions(store, form["Email"], form["FileserverName"], form["Path"]);
                    case "GetFileservers": return GetFileservers(store, account);
                    case "RequestAccess": return Success(new XElement("AccountName", account.ServerUserName), new XElement("AccountEmail", account.Email));
                    case "GetAccountInfo": return GetAccountInfo(account, form["IncludeCertificate"] == bool.TrueString);
                    case "GetPipeMessages": return GetPipeMessages(store, account);
                    case "Mv": return Mv(store, form);
                    default: return Error($"Unknown task {task}");
                }
            });
        }

        private static XElement Logon(ControllerStore store, string email, string password)
        {
            var account = store.FindAccount(email);
            if (account == null || account.PasswordHash != ControllerStore.Hash(password))
                return Error("Wrong email or password");

            var token = Guid.NewGuid().ToString("N");
            store.Tokens.Add(new IssuedToken
            {
                Token = token,
                Email = account.Email,
                ServerUserName = account.ServerUserName,
                Issued = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            });
            return Success(new XElement("Token", token));
        }

        private static XElement GetPermissions(ControllerStore store, string email, string workspace, string path)
        {
            if (store.FindWorkspace(workspace) == null)
                return Error($"Unknown workspace {workspace}");

            var permissions = store.Permissions.Where(p =>
                string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(p.Workspace, workspace, StringComparison.OrdinalIgnoreCase) &&
                (string.IsNullOrEmpty(path) || string.Equals(p.Path, path, StringComparison.OrdinalIgnoreCase)));

            return Success(new XElement("Permissions", permissions.Select(p => new XElement("Permission",
                new XElement("Email", p.Email),
                new XElement("Path", p.Path),
                new XElement("Access", p.Access),
                new XElement("Status", p.Status),
                new XElement("AllowInvite", p.AllowInvite),
                new XElement("AllowFolderLink", p.AllowFolderLink),
                new XElement("AllowWidget", p.AllowWidget),
                new XElement("AllowEmail2Folder", p.AllowEmail2Folder)))));
        }

        /// <summary>
        /// The workspaces the account owns or holds a permission on.
        /// </summary>
        private static XElement GetFileservers(ControllerStore store, StoredAccount account)
        {
            var workspaces = store.Workspaces.Where(w =>
                string.Equals(w.OwnerEmail, account.Email, StringComparison.OrdinalIgnoreCase) ||
                store.Permissions.Any(p => string.Equals(p.Workspace, w.Name, StringComparison.OrdinalIgnoreCase) &&
                                           string.Equals(p.Email, account.Email, StringComparison.OrdinalIgnoreCase)));

            return Success(new XElement("Fileservers", workspaces.Select(w => new XElement("Fileserver",
                new XElement("Name", w.Name),
                new XElement("Label", w.Label),
                new XElement("StorageApiUrl", w.StorageApiUrl),
                new XElement("InstallStatus", w.InstallStatus),
                new XElement("Quota", w.Quota),
                new XElement("QuotaWarningLevel", w.QuotaWarningLevel),
                new XElement("SendUserList", w.SendUserList),
                new XElement("OpenEmail2Folder", w.OpenEmail2Folder),
                new XElement("OwnerEmail", w.OwnerEmail),
                new XElement("WebDAVUrl", w.WebDAVUrl)))));
        }

        private static XElement GetAccountInfo(StoredAccount a, bool includeCertificate)
        {
            return Success(
                new XElement("IsTrial", a.IsTrial),
                new XElement("TrialExpiryDstamp", a.TrialExpiryDstamp),
                new XElement("Confirmed", a.Confirmed),
                new XElement("ConfirmationExpiryDstamp", a.ConfirmationExpiryDstamp),
                new XElement("FirstName", a.FirstName),
                new XElement("LastName", a.LastName),
                new XElement("Email", a.Email),
                new XElement("TwoFactorSecret", a.TwoFactorSecret),
                new XElement("PasswordExpiryDstamp", a.PasswordExpiryDstamp),
                new XElement("SSLTunnelCert", includeCertificate ? a.SSLTunnelCert : ""),
                new XElement("SSLTunnelCertHash", a.SSLTunnelCertHash));
        }

        /// <summary>
        /// Hands out the account's pending notices once and removes them from the store.
        /// </summary>
        private static XElement GetPipeMessages(ControllerStore store, StoredAccount account)
        {
            var notices = store.Notices.Where(n => string.Equals(n.Email, account.Email, StringComparison.OrdinalIgnoreCase)).ToList();
            store.Notices.RemoveAll(notices.Contains);

            return Success(new XElement("PipeMessages", notices.Select(n => new XElement("PipeMessage",
                new XElement("Type", n.Type),
                new XElement("AccountName", account.ServerUserName),
                n.Fields.Select(f => new XElement(f.Key, f.Value)),
                n.Settings.Count > 0 ? Settings(n.Settings) : null))));
        }

        private static XElement Mv(ControllerStore store, NameValueCollection form)
        {
            if (store.FindWorkspace(form["FileserverName"]) == null)
                return Error($"Unknown workspace {form["FileserverName"]}");

            store.Moves.Add(new[] { "FileserverName", "OldPath", "NewPath", "LocationID" }.ToDictionary(k => k, k => form[k]));
            return Success();
        }

        private static XElement Settings(Dictionary<string, string> settings) =>
            new XElement("Settings", settings.Select(s => new XElement("Setting", new XElement("Key", s.Key), new XElement("Value", s.Value))));

        private static XElement Success(params object[] payload) =>
            new XElement("Response", new XElement("Status", "Success"), new XElement("Message"), payload);

        private static XElement Error(string message) =>
            new XElement("Response", new XElement("Status", "Error"), new XElement("Message", message));
    }
}
