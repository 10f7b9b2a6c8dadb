using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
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
