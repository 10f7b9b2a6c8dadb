// Stand-in for the product's own file server, the far end of SSLTunnel.exe (SSLTunnel).
// It listens with TLS on 127.0.0.1, requires a client certificate issued by the configured CA,
// reads the tunnel's header line, pings the tunnel on channel 0 and carries channel 1 to and from
// `unison -server` in the framing of SSLTunnel's Tunnel: [channel byte][length int32 LE][payload].
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace FileServer
{
    public static class Program
    {
        /// <summary>
        /// Settings are key=value arguments: port, cert (server PFX), certpass, ca (PEM or DER of the
        /// CA that signs client certificates), root (folder Unison serves; its HOME), unison (program),
        /// ping (seconds between pings, 0 = only the first). "encrypt VALUE" prints VALUE in the
        /// tunnel's environment-variable form instead.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "encrypt")
            {
                Console.WriteLine(EnvCrypter.Encrypt(args[1]));
                return 0;
            }

            var settings = new Dictionary<string, string>
            {
                ["port"] = "4443", ["cert"] = "server.pfx", ["certpass"] = "", ["ca"] = "ca.crt",
                ["root"] = Environment.CurrentDirectory, ["unison"] = "unison", ["ping"] = "30"
            };
            foreach (var arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq <= 0 || !settings.ContainsKey(arg.Substring(0, eq)))
                {
                    Console.Error.WriteLine("Usage: FileServer.exe [port=4443] [cert=server.pfx] [certpass=] [ca=ca.crt] [root=DIR] [unison=unison] [ping=30] | encrypt VALUE");
                    return 1;
                }
                settings[arg.Substring(0, eq)] = arg.Substring(eq + 1);
            }

            var serverCert = new X509Certificate2(settings["cert"], settings["certpass"]);
            var ca = new X509Certificate2(settings["ca"]);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(settings["port"]));
            listener.Start();
            Console.Error.WriteLine("FileServer listening on 127.0.0.1:" + settings["port"] + ", serving " + settings["root"]);

            while (true)
            {
                var client = listener.AcceptTcpClient();
                var session = new Session(client, serverCert, ca, settings["root"], settings["unison"], int.Parse(settings["ping"]));
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }
}
