// Stand-in for the product's file server (see Program.cs): one tunnel connection, handed to
// `unison -server`.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace FileServer
{
    public class Session
    {
        private readonly TcpClient client;
        private readonly X509Certificate2 serverCert;
        private readonly X509Certificate2 ca;
        private readonly string root;
        private readonly string unison;
        private readonly int pingSeconds;
        private readonly object writeLock = new object();
        private readonly string peer;
        private SslStream ssl;

        public Session(TcpClient client, X509Certificate2 serverCert, X509Certificate2 ca, string root, string unison, int pingSeconds)
        {
            this.client = client;
            this.serverCert = serverCert;
            this.ca = ca;
            this.root = root;
            this.unison = unison;
            this.pingSeconds = pingSeconds;
            peer = client.Client.RemoteEndPoint.ToString();
        }

        public void Run()
        {
            Process server = null;
            Timer pinger = null;
            try
            {
                ssl = new SslStream(client.GetStream(), false, ValidateClient);
                // TLS 1.2 only, as a current server takes it
                ssl.AuthenticateAsServer(serverCert, true, SslProtocols.Tls12, false);

                // version clientVersion fileserver locationid unisonVersion syncToken os
                var header = ReadHeaderLine();
                Log("header: " + header);

                pinger = new Timer(_ => Ping(), null, 0, pingSeconds > 0 ? pingSeconds * 1000 : Timeout.Infinite);

                var start = new ProcessStartInfo(unison, "-server")
                {
                    UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = root
                };
                start.EnvironmentVariables["HOME"] = root;
                server = Process.Start(start);
                var fromUnison = server.StandardOutput.BaseStream;
                new Thread(() => UnisonToTunnel(fromUnison)) { IsBackground = true }.Start();
                TunnelToUnison(server.StandardInput.BaseStream);
            }
            catch (Exception e)
            {
                Log("connection ended: " + e.Message);
            }
            finally
            {
                pinger?.Dispose();
                if (server != null && !server.WaitForExit(5000))
                    server.Kill();
                client.Close();
                Log("closed");
            }
        }

        /// <summary>
        /// Only certificates whose chain ends at the configured CA are accepted.
        /// </summary>
        private bool ValidateClient(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (certificate == null)
            {
                Log("no client certificate");
                return false;
            }
            var own = new X509Chain();
            own.ChainPolicy.ExtraStore.Add(ca);
            own.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            own.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            bool ok = own.Build(new X509Certificate2(certificate))
                && own.ChainElements[own.ChainElements.Count - 1].Certificate.Thumbprint == ca.Thumbprint;
            Log("client certificate " + certificate.Subject + (ok ? " accepted" : " rejected"));
            return ok;
        }

        private string ReadHeaderLine()
        {
            var line = new MemoryStream();
            int b;
            while ((b = ssl.ReadByte()) != '\n')
            {
                if (b < 0)
                    throw new EndOfStreamException("no header line");
                line.WriteByte((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray());
        }

        /// <summary>
        /// Upstream: [0] is the tunnel's ping answer, [1][len][payload] is Unison data.
        /// </summary>
        private void TunnelToUnison(Stream toUnison)
        {
            var buf = new byte[65536];
            int channel;
            while ((channel = ssl.ReadByte()) >= 0)
            {
                if (channel == 0)
                {
                    Log("ping answered");
                    continue;
                }
                if (channel != 1)
                    throw new InvalidDataException("unknown channel " + channel);
                ReadExactly(buf, 4);
                int length = BitConverter.ToInt32(buf, 0);
                while (length > 0)
                {
                    int n = ssl.Read(buf, 0, Math.Min(length, buf.Length));
                    if (n <= 0)
                        throw new EndOfStreamException("frame cut short");
                    toUnison.Write(buf, 0, n);
                    length -= n;
                }
                toUnison.Flush();
            }
            toUnison.Close();
        }

        /// <summary>
        /// Downstream: each chunk Unison writes goes out as [1][len][payload]; its end closes the link.
        /// </summary>
        private void UnisonToTunnel(Stream fromUnison)
        {
            try
            {
                var buf = new byte[65536];
                int n;
                while ((n = fromUnison.Read(buf, 5, buf.Length - 5)) > 0)
                {
                    buf[0] = 1;
                    Array.Copy(BitConverter.GetBytes(n), 0, buf, 1, 4);
                    Write(buf, n + 5);
                }
            }
            catch (Exception e)
            {
                Log("unison output ended: " + e.Message);
            }
            client.Close();
        }

        private void Ping()
        {
            try
            {
                Write(new byte[] { 0 });
            }
            catch (Exception e)
            {
                Log("ping failed: " + e.Message);
            }
        }

        private void Write(byte[] data, int length = -1)
        {
            lock (writeLock)
            {
                ssl.Write(data, 0, length < 0 ? data.Length : length);
                ssl.Flush();
            }
        }

        private void ReadExactly(byte[] buf, int count)
        {
            for (int done = 0; done < count;)
            {
                int n = ssl.Read(buf, done, count - done);
                if (n <= 0)
                    throw new EndOfStreamException("frame cut short");
                done += n;
            }
        }

        private void Log(string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " [" + peer + "] " + message);
        }
    }
}
