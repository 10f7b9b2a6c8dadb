using System.IO;
using Connection.Providers;
using Messaging.Client;
using SoldeLor.Stubs.SyncServer;

namespace SoldeLor.Tests.RemoteReplica
{
    /// <summary>
    /// The sync-server stand-in on a free port of 127.0.0.1, its workspaces in &lt;dir&gt;/server,
    /// with one token ("tok-1" for ann) in its store, and the location that connects to it.
    /// </summary>
    internal static class SyncServerStandIn
    {
        public class LocationA : ClientInfoProvider
        {
            public override ClientInfo GetClientInfoSettings() => new ClientInfo("loc-A", "1.0", "Service", "test box", global::Messaging.Serialization.MessageSerializer.JsonFormat);
        }

        public static SyncServerHost Start(string dir, out int port)
        {
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(dir).FullName, "store.json"), "{\"Tokens\":[{\"Token\":\"tok-1\",\"Email\":\"ann@example.com\",\"ServerUserName\":\"ann\",\"Issued\":0}]}");
            port = Ports.Free();
            var host = new SyncServerHost(Path.Combine(dir, "server"), Path.Combine(dir, "store.json"));
            host.Start(port);
            return host;
        }
    }
}
