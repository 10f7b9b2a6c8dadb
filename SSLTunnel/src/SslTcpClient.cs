/*
 * Entry point and connection setup. It reads settings from the command line or, with -env, from
 * environment variables read through GetEnvVar. It then connects to the server directly or through
 * a proxy, wraps the connection in TLS with a client certificate, and runs a Tunnel that relays
 * between standard input/output and the encrypted stream. Proxy settings always come from
 * environment variables; SetProxy stores them before Run reads them. Run finishes by calling
 * Environment.Exit, with 0 after the tunnel ends and 1 on failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace SSLTunnel
{
    public class SslTcpClient
    {
        /// <summary>
        /// Set after the TLS handshake succeeds, to the SslStream wrapped in AsyncWriteStream. Run
        /// gives this same object to the tunnel for both directions.
        /// </summary>
        private static Stream _objNetworkStream = null;
        private Tunnel _objTunnel = null;

        public static int Main(string[] args)
        {
            try
            {
                String serverCertificateName = null;
                // DisplayUsage exits the process, so the code below can count on at least one
                // argument.
                if (args == null || args.Length < 1)
                {
                    DisplayUsage();
                }
                int serverPort = 443;
                // args[0] is the server name; options are read from index 1 on.
                string serverName = args.Length > 0 ? args[0] : "";
                string proxyHost = "";
                string proxyUser = "";
                string proxyPass = "";
                string proxyMethod = "";
                string proxyAuthMethod = "";
                String destPort = "";
                String clientCert = "";
                String clientCertFile = "";
                String fileserver = "";
                String clientVersion = "";
                String locationid = "";
                string unisonVersion = "";
                string syncToken = "";
                bool UseSNI = false;
                string appname = "";

                // -env anywhere in the arguments switches the settings below to environment
                // variables, and the other option flags are then ignored. Presence is tested on
                // the raw variable, but the value used is the one GetEnvVar returns. The server
                // name stays args[0] unless STunnelHostname is set.
                if (args.Contains("-env"))
                {

                    if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("STunnelHostname")))
                                       serverName = GetEnvVar("STunnelHostname");

                    // Convert.ToInt32 throws FormatException on text that is not a number, and
                    // Main's catch turns that into exit code 1.
                    if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("STunnelPort")))
                        serverPort = Convert.ToInt32(GetEnvVar("STunnelPort"));


                    if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("SoftwareVersion")))
                        clientVersion = GetEnvVar("SoftwareVersion");

                    if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("STunnelCert")))
                        clientCert = GetEnvVar("STunnelCert");

                    if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("Fileserver")))
                        fileserver = GetEnvVar("Fileserver");

                    if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("LocationID")))
                        locationid = GetEnvVar("LocationID");

                    if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("SynchronizerVersion")))
                        unisonVersion = GetEnvVar("SynchronizerVersion");

                    if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("SyncToken")))
                        syncToken = GetEnvVar("SyncToken");

                    if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AppName")))
                        appname = GetEnvVar("AppName");
                    // Set before Trace is read below, so trace file paths built later include it.
                    Log.AppName = appname;

                    // Convert.ToBoolean accepts only "true" or "false" in any letter case. Any
                    // other text throws FormatException, which ends Main with code 1.
                    if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("SNI")) &&
                            Convert.ToBoolean(GetEnvVar("SNI")))
                    {
                        Log.info("SNI = enabled");
                        UseSNI = true;
                    }

                    if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("Trace")) &&
                            Convert.ToBoolean(GetEnvVar("Trace")))
                    {
                        Log.TraceMessages = true;
                        Log.info("Trace = enabled");
                    }

                    if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("Debug")) &&
                            Convert.ToBoolean(GetEnvVar("Debug")))
                    {
                        Log.DebugMessages = true;
                        Log.info("Debug = enabled");
                    }


                }
                else
                {
                    // Each option with a value consumes it by advancing i. -e skips one following
                    // argument, -s and -d take none, and unknown options are passed over. Example:
                    // "host -p 8443 -s" sets port 8443 and then turns SNI on. A value missing at
                    // the end throws IndexOutOfRangeException, which Main turns into exit code 1.
                    int i = 1;
                    while (i < args.Length)
                    {
                        string option = args[i++];
                        if (option.Equals("-e"))
                            i++;
                        if (option.Equals("-p"))
                            serverPort = Int32.Parse(args[i++]);
                        if (option.Equals("-cert"))
                            clientCert = args[i++];
                        if (option.Equals("-certfile"))
                            clientCertFile = args[i++];
                        if (option.Equals("-u"))
                            unisonVersion = args[i++];
                        if (option.Equals("-v"))
                            clientVersion = args[i++];
                        if (option.Equals("-f"))
                            fileserver = args[i++];
                        if (option.Equals("-l"))
                            locationid = args[i++];
                        if (option.Equals("-t"))
                            syncToken = args[i++];
                        if (option.Equals("-s"))
                            UseSNI = true;
                        if (option.Equals("-d"))
                            Log.DebugMessages = true;
                    }
                }
                // The server certificate is validated against the same name used to connect.
                serverCertificateName = serverName;

                // The certificate password and every proxy setting come from environment variables
                // in both modes. An empty port value leaves proxyPort at 0.
                string clientCertPass = GetEnvVar("SyncClientCertPass");
                proxyHost = GetEnvVar("SyncProxyHost");
                int proxyPort = 0;
                string strPort = GetEnvVar("SyncProxyPort");
                if (!String.IsNullOrEmpty(strPort))
                    proxyPort = Int32.Parse(strPort);

                proxyUser = GetEnvVar("SyncProxyUser");
                proxyPass = GetEnvVar("SyncProxyPass");
                proxyMethod = GetEnvVar("SyncProxyMethod");
                proxyAuthMethod = GetEnvVar("SyncProxyAuthMethod");

                SslTcpClient client = new SslTcpClient();
                client.SetProxy(proxyHost, proxyPort, proxyUser, proxyPass, proxyMethod, proxyAuthMethod);
                client.Run(proxyHost, serverName, serverCertificateName, serverPort, clientCert, clientCertFile, clientCertPass, clientVersion, fileserver, locationid, unisonVersion, syncToken, UseSNI, appname);

                return 0;
            }
            catch (Exception pEx)
            {
                Log.error("Exception occurred! Connection is closed...");
                Log.info(pEx.ToString());
                return 1;
            }
        }

        public SslTcpClient()
        {
        }

        /// <summary>
        /// Returns the first entry of localCertificates whatever the target host or acceptable
        /// issuers. Returns null when the collection is empty, in which case no client certificate
        /// is offered.
        /// </summary>
        public X509Certificate SelectLocalCertificate(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
        {
            foreach (X509Certificate cert in localCertificates)
            {
                return cert;
            }
            return null;
        }

        /// <summary>
        /// Accepts the server certificate only when SslStream reports no policy errors. Any name
        /// mismatch or chain error makes AuthenticateAsClient throw AuthenticationException.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            Log.error("Server certificate validation failed: " + sslPolicyErrors);
            return false;
        }

        private String _strProxyHost = "";
        private String _strProxyUser = "";
        private String _strProxyPass = "";
        /// <summary>
        /// Chooses the path in Run. "HTTP", "SOCKS4" and "SOCKS5" pick a proxy; any other value,
        /// including empty or "DIRECT", connects directly.
        /// </summary>
        private String _strProxyMethod = "";
        private String _strProxyAuthMethod = "";
        private int _intProxyPort = 8080;

        public void SetProxy(String strProxyHost, int intProxyPort, String strProxyUser,
            String strProxyPass, String strProxyMethod, String strProxyAuthMethod)
        {
            _strProxyHost = strProxyHost;
            _intProxyPort = intProxyPort;
            _strProxyUser = strProxyUser;
            _strProxyPass = strProxyPass;
            _strProxyMethod = strProxyMethod;
            _strProxyAuthMethod = strProxyAuthMethod;
        }

        /// <summary>
        /// Opens the transport, loads the client certificate and completes TLS, then relays until
        /// both tunnel directions end. The proxy parameter is only passed on to the retry call.
        /// </summary>
        public void Run(string proxy, string serverName, String serverCertificateName, int serverPort, string clientCert, string clientCertFile, string clientCertPass, string clientVersion, string fileserver, string locationid, string unisonVersion, string syncToken, bool pUseSNI, string appname)
        {
            try
            {

                TcpClient client = null;

                // Records that the current client came from a proxy, so a later failure can retry
                // directly. It is cleared once a direct connection is made.
                Boolean proxyTunnelSetupAttempted = true;

                switch (_strProxyMethod)
                {
                    case "HTTP":
                        client = ProxyTunnel.createHttpTunnel(_strProxyHost, _intProxyPort, _strProxyUser, _strProxyPass, serverName, serverPort.ToString());
                        break;
                    case "SOCKS4":
                        // Parsing the ports as UInt16 throws OverflowException outside 0–65535,
                        // and the outer catch turns that into exit code 1.
                        client = ProxyTunnel.createSocks4Tunnel(_strProxyHost, UInt16.Parse(_intProxyPort.ToString()), serverName, UInt16.Parse(serverPort.ToString()), _strProxyUser, _strProxyPass);
                        break;
                    case "SOCKS5":
                        client = ProxyTunnel.createSocks5Tunnel(_strProxyHost, UInt16.Parse(_intProxyPort.ToString()), serverName, UInt16.Parse(serverPort.ToString()), _strProxyUser, _strProxyPass);
                        break;
                    default:
                        Log.info("Setting up direct server connection..");
                        client = new TcpClient(serverName, serverPort);
                        proxyTunnelSetupAttempted = false;
                        break;
                }

                // A null client here means the proxy refused the request, so one direct connection
                // is tried instead. Connection exceptions skip this and go to the outer catch.
                if (client == null)
                {
                    if (proxyTunnelSetupAttempted == true)
                    {
                        Log.info("Creating proxy tunnel failed. Trying to setup direct connection..");
                        client = new TcpClient(serverName, serverPort);
                        proxyTunnelSetupAttempted = false;
                    }
                }

                if (client == null)
                {
                    throw new Exception("Unable to create TcpClient");
                }

                // clientCert, when set, is base64 certificate data and takes precedence over
                // clientCertFile; either one is opened with clientCertPass. A
                // CryptographicException, such as one from a wrong password, ends the process with
                // 1 before TLS starts. Invalid base64 throws FormatException instead, and the
                // outer catch handles that.
                X509Certificate2Collection clientCertificates = new X509Certificate2Collection();
                try
                {
                    X509Certificate2 clientCertificate = String.IsNullOrEmpty(clientCert) ? new X509Certificate2(clientCertFile, clientCertPass)
                        : new X509Certificate2(Convert.FromBase64String(clientCert), clientCertPass);
                    clientCertificates.Add(clientCertificate);
                }
                catch (System.Security.Cryptography.CryptographicException pEx)
                {
                    Log.error("Client Certificate Authentication failed - closing the connection.", pEx);
                    client.Close();
                    Environment.Exit(1);
                }


                var clientStream = client.GetStream();
                // Only the socket stream gets this timeout. A write blocked longer than 45 seconds
                // throws IOException.
                clientStream.WriteTimeout = 45000; // miliseconds
                Stream networkStm = clientStream;
                // With SNI on, the hostname header goes out as the first bytes on the socket,
                // ahead of the TLS ClientHello.
                if (pUseSNI)
                {
                    networkStm = new FakeSniStream(client.GetStream(), serverName);
                }
                // Create  an SSL stream that will close the client's stream.
                SslStream sslStream = new SslStream(
                    networkStm,
                    false,
                    new RemoteCertificateValidationCallback(ValidateServerCertificate),
                    new LocalCertificateSelectionCallback(SelectLocalCertificate)
                    );
                // The final false turns off certificate revocation checking.
                try
                {
                    // None: the protocols the system holds safe (TLS 1.2 and later), not one fixed version
                    sslStream.AuthenticateAsClient(serverCertificateName, clientCertificates, System.Security.Authentication.SslProtocols.None, false);
                }
                catch (Exception pEx)
                {
                    Log.error("SSL client authentication failed", pEx);
                    // AuthenticationException means the handshake itself failed, so no retry is
                    // made. Other exceptions, such as I/O errors over a proxy path, lead to one
                    // retry without the proxy.
                    if (pEx is AuthenticationException)
                    {
                        Log.debug("Authentication failed - closing the connection.");
                    }
                    else
                    {
                        Log.debug("Exception occurred while setting up the connection");
                        // try again with the default values
                        if (proxyTunnelSetupAttempted == true)
                        {
                            Log.info("Retry without the proxy..");
                            client.Close();
                            // "DIRECT" matches no proxy case, so the recursive Run connects
                            // directly with proxyTunnelSetupAttempted false, and that blocks a
                            // second retry.
                            SetProxy(string.Empty, 8080, string.Empty, string.Empty, "DIRECT", string.Empty);
                            Run(proxy, serverName, serverCertificateName, serverPort, clientCert, clientCertFile, clientCertPass, clientVersion, fileserver, locationid, unisonVersion, syncToken, pUseSNI, appname);
                            // The recursive Run ends the process itself. This return only stops
                            // this call from going on with the failed stream.
                            return;
                        }
                    }

                    client.Close();
                    Environment.Exit(1);
                }

                _objNetworkStream = new AsyncWriteStream(sslStream, false);

                _objTunnel = new Tunnel(appname);
                // Local side: standard input supplies data bound for the network, and standard
                // output receives data from it.
                _objTunnel.UnisonToClientStream = Console.OpenStandardInput();
                _objTunnel.ClientToNetworkStream = _objNetworkStream;
                _objTunnel.NetworkToClientStream = _objNetworkStream;
                _objTunnel.ClientToUnisonStream = new AsyncWriteStream(Console.OpenStandardOutput(), true);
                _objTunnel.ClientVersion = clientVersion;
                _objTunnel.Fileserver = fileserver;
                _objTunnel.Locationid = locationid;
                _objTunnel.UnisonVersion = unisonVersion;
                _objTunnel.SyncToken = syncToken;

                Thread clientListener;

                clientListener = new Thread(_objTunnel.LocalToRemote);

                // RemoteToLocal runs first on this thread, and the LocalToRemote thread starts
                // only after it returns. Join then waits for that thread before the process exits
                // with 0.
                _objTunnel.RemoteToLocal();
                clientListener.Start();
                clientListener.Join();

                Environment.Exit(0);
            }
            catch (Exception pEx)
            {
                // Logs the innermost exception at debug level, then the full exception text as an
                // error, and exits with 1.
                Log.error("An unhandled exception occurred: Exit", pEx);
                Log.error(String.Format("{0}", pEx));
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Prints usage to standard output and exits with 1 rather than returning.
        /// </summary>
        private static void DisplayUsage()
        {
            Console.WriteLine("Usage: SSLTunnel.exe [serverCertificateName] [-p port] [-cert clientCert] [-certfile clientCertFile] -v clientversion -f fileserver -l locationid -t SyncToken");
            Environment.Exit(1);
        }

        static readonly string c_encrypstring = "ENCRYPTION_KEY_PLACEHOLDER";
        
        /// <summary>
        /// Every environment value this class uses passes through DeCrypter.decrypt with
        /// c_encrypstring, so each variable must hold text that decrypt accepts.
        /// </summary>
        private static string GetEnvVar(string envName)
        {
            string val = SSLTunnel.Decryption.DeCrypter.decrypt(Environment.GetEnvironmentVariable(envName), c_encrypstring);
            return val;
        }
    }
}
