using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SoldeLor.Tests.Tunnel
{
    public class TunnelTests
    {
        [Fact]
        public void LocalToRemote_SendsHeaderLineThenUnisonDataOnChannelOne()
        {
            var network = new MemoryStream();
            var tunnel = new SSLTunnel.Tunnel("")
            {
                UnisonToClientStream = new MemoryStream(Encoding.ASCII.GetBytes("abc")),
                ClientToNetworkStream = network,
                ClientVersion = "9.9", Fileserver = "fs1", Locationid = "loc1", UnisonVersion = "2.52.1", SyncToken = "tok1"
            };

            tunnel.LocalToRemote();

            var sent = network.ToArray();
            int eol = Array.IndexOf(sent, (byte)'\n');
            var header = Encoding.UTF8.GetString(sent, 0, eol).Split(' ');
            Assert.Equal(new[] { "9.9", "fs1", "loc1", "2.52.1", "tok1" }, header.Skip(1).Take(5));
            Assert.Equal(new byte[] { 1, 3, 0, 0, 0, (byte)'a', (byte)'b', (byte)'c' }, sent.Skip(eol + 1));
        }

        [Fact]
        public void RemoteToLocal_AnswersPingAndJoinsAFrameSplitAcrossReads()
        {
            // A ping, then "hello" on channel 1 with its length header cut between two reads.
            var network = new ChunkStream(new byte[] { 0, 1, 5, 0 }, new byte[] { 0, 0, (byte)'h', (byte)'e' }, new byte[] { (byte)'l', (byte)'l', (byte)'o' });
            var upstream = new MemoryStream();
            var unison = new MemoryStream();
            var tunnel = new SSLTunnel.Tunnel("") { NetworkToClientStream = network, ClientToNetworkStream = upstream, ClientToUnisonStream = unison };

            tunnel.RemoteToLocal();

            Assert.True(network.AllRead.WaitOne(5000));
            Thread.Sleep(200);
            Assert.Equal(new byte[] { 0 }, upstream.ToArray());
            Assert.Equal("hello", Encoding.ASCII.GetString(unison.ToArray()));
        }

        /// <summary>
        /// Close while the writer waits on an empty queue closes the inner stream; once a write to
        /// the inner stream fails, further writes fail at once instead of blocking on the full queue.
        /// </summary>
        [Fact]
        public void AsyncWriteStream_ClosesAndFailsLaterWritesAfterAFailedOne()
        {
            var idle = new InnerStream();
            var stream = new SSLTunnel.AsyncWriteStream(idle, false);
            stream.Write(new byte[1], 0, 1);
            Assert.True(idle.Written.WaitOne(5000));
            Thread.Sleep(200);
            stream.Close();
            Assert.True(idle.Closed.WaitOne(5000));

            var failing = new SSLTunnel.AsyncWriteStream(new InnerStream { Fail = true }, false);
            var writes = Task.Run(() => { for (int i = 0; i < 3; i++) failing.Write(new byte[1], 0, 1); });
            Assert.ThrowsAny<Exception>(() => writes.Wait(5000));
        }

        /// <summary>
        /// SOCKS5 with user name and password: the proxy reads the authentication by its length
        /// fields (RFC 1929), and the connect request follows it with version 5.
        /// </summary>
        [Fact]
        public void Socks5_AuthenticatesAndThenSendsTheConnectRequest()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (var peer = listener.AcceptTcpClient())
                {
                    var s = peer.GetStream();
                    Func<int, byte[]> read = n => { var b = new byte[n]; for (int i = 0; i < n;) i += s.Read(b, i, n - i); return b; };
                    read(4);
                    s.Write(new byte[] { 5, 2 }, 0, 2);
                    var user = read(read(2)[1] + 1);
                    read(user.Last());
                    s.Write(new byte[] { 1, 0 }, 0, 2);
                    byte status = read(4)[0] == 5 ? (byte)0 : (byte)1;
                    s.Write(new byte[] { 5, status, 0, 1, 127, 0, 0, 1, 0, 80 }, 0, 10);
                }
            });
            var tunnel = SSLTunnel.ProxyTunnel.createSocks5Tunnel("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "127.0.0.1", 4443, "usr", "pw");
            listener.Stop();
            Assert.NotNull(tunnel);
            tunnel.Close();
        }

        /// <summary>
        /// README "SSLTunnel": test certificates, the file-server stand-in and Unison with
        /// SSLTunnel.exe as its ssh command, the client certificate given as a file (-certfile).
        /// The stand-in takes TLS 1.2 only, as current servers do.
        /// </summary>
        [Fact]
        public void CertFile_UnisonSyncsAFolderThroughTheTunnel()
        {
            var root = Path.Combine(Path.GetTempPath(), "soldelor-tunnel-" + Guid.NewGuid().ToString("N"));
            var bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "bin"));
            Directory.CreateDirectory(Path.Combine(root, "home", "folder"));
            Directory.CreateDirectory(Path.Combine(root, "fs", "folder"));
            File.WriteAllText(Path.Combine(root, "home", "folder", "a.txt"), "through the tunnel");
            File.WriteAllText(Path.Combine(root, "pki.sh"), $@"set -e
openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 1 -subj /CN=CA
for n in server client; do
  openssl req -newkey rsa:2048 -nodes -keyout $n.key -out $n.csr -subj /CN=$n
  echo subjectAltName=DNS:localhost > $n.ext
  openssl x509 -req -in $n.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out $n.crt -days 1 -extfile $n.ext
  openssl pkcs12 -export -in $n.crt -inkey $n.key -out $n.pfx -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
done
cert-sync --user ca.crt
printf '#!/bin/sh\nexec mono {bin}/SSLTunnel.exe ""$@""\n' > ssltunnel && chmod +x ssltunnel
");
            // HOME is the test's own (and Mono's user store under it, not XDG_CONFIG_HOME), so
            // cert-sync trusts the CA for these processes only.
            Func<string, string, Process> start = (file, args) =>
            {
                var info = new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = root, RedirectStandardError = true };
                info.EnvironmentVariables["HOME"] = Path.Combine(root, "home");
                info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
                return Process.Start(info);
            };
            Assert.True(start("sh", "pki.sh").WaitForExit(60000));
            int port = Ports.Free();
            var server = start("mono", $"{bin}/FileServer.exe port={port} cert=server.pfx ca=ca.crt root={root}/fs");
            try
            {
                server.StandardError.ReadLine(); // "FileServer listening on ..."
                var unison = start("unison", $"{root}/home/folder ssh://localhost/folder -sshcmd {root}/ssltunnel -batch -auto " +
                    $"-sshargs \"-p {port} -certfile {root}/client.pfx -v 1.0 -f fs1 -l loc1 -u 2.52.1 -t token\"");
                var log = unison.StandardError.ReadToEnd();
                unison.WaitForExit();
                Assert.True(unison.ExitCode == 0, log);
                Assert.Equal("through the tunnel", File.ReadAllText(Path.Combine(root, "fs", "folder", "a.txt")));
            }
            finally
            {
                server.Kill();
                try { Directory.Delete(root, true); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Inner stream of an AsyncWriteStream: notes a write and its close, or fails every write.
        /// </summary>
        private class InnerStream : MemoryStream
        {
            public readonly ManualResetEvent Written = new ManualResetEvent(false), Closed = new ManualResetEvent(false);
            public bool Fail;

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (Fail)
                    throw new IOException("the peer is gone");
                base.Write(buffer, offset, count);
                Written.Set();
            }

            protected override void Dispose(bool disposing)
            {
                Closed.Set();
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Network side that hands out one chunk per read and then stays open without an answer,
        /// as an idle connection does (no thread waits on it, so nothing is left to fail when the
        /// test domain unloads: the tunnel exits the process when its network read fails).
        /// </summary>
        private class ChunkStream : Stream
        {
            private readonly ConcurrentQueue<byte[]> chunks = new ConcurrentQueue<byte[]>();
            public readonly ManualResetEvent AllRead = new ManualResetEvent(false);

            public ChunkStream(params byte[][] data)
            {
                foreach (var chunk in data)
                    chunks.Enqueue(chunk);
            }

            public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                var read = new TaskCompletionSource<int>(state);
                if (!chunks.TryDequeue(out byte[] chunk))
                {
                    AllRead.Set();
                    return read.Task;
                }
                Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                read.SetResult(chunk.Length);
                Task.Run(() => callback(read.Task));
                return read.Task;
            }

            public override int EndRead(IAsyncResult asyncResult) => ((Task<int>)asyncResult).Result;

            public override int Read(byte[] buffer, int offset, int count) => EndRead(BeginRead(buffer, offset, count, _ => { }, null));

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
