using System;
using System.IO;
using API;
using Encryption;
using Encryption.OS.Win;
using SoldeLor.Stubs.Controller;

namespace SoldeLor.Tests.Api
{
    /// <summary>
    /// The controller stand-in on a free port of 127.0.0.1 with its own store; the API points at it.
    /// </summary>
    public sealed class ControllerFixture : IDisposable
    {
        public string StorePath { get; }
        public ControllerServer Server { get; }

        public ControllerFixture()
        {
            StorePath = Path.Combine(Path.GetTempPath(), "soldelor-api-" + Guid.NewGuid().ToString("N"), "store.json");
            var port = Ports.Free();

            // The port goes into the store before the server is built from that store path.
            ControllerStore.Change(StorePath, s => s.Port = port);
            Server = new ControllerServer(StorePath);
            Server.Start();

            Crypter.SetOSCredentialCrypter(new DataProtectionApiCrypter());
            global::API.Api.Initialize(new Uri($"http://127.0.0.1:{port}/"));
        }

        public T Change<T>(Func<ControllerStore, T> change) => ControllerStore.Change(StorePath, change);

        public void Dispose()
        {
            Server.Dispose();
            // Failures to delete the folder are ignored.
            try { Directory.Delete(Path.GetDirectoryName(StorePath), true); } catch (Exception) { }
        }
    }
}
