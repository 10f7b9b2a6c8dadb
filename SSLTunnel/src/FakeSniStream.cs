/*
 * Wraps a stream so that the first Write sends a short hostname header ahead of the caller's
 * bytes. Every later Write, and each other overridden member, goes straight to the wrapped stream.
 * SslTcpClient.Run puts it beneath the SslStream when SNI is on, so the header reaches the socket
 * before the TLS handshake.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace SSLTunnel
{
    public class FakeSniStream : Stream
    {
        private Stream innerStream;
        private String hostname;
        /// <summary>
        /// Stays false until the first Write has written and flushed the header. If that write
        /// throws, it stays false, and the next Write sends the header again.
        /// </summary>
        private bool HostnamePrepended;

        public FakeSniStream(Stream innerStream, String hostname)
        {
            this.innerStream = innerStream;
            this.hostname = hostname;
        }

        override public bool CanRead { get { return innerStream.CanRead; } }
        override public bool CanSeek { get { return innerStream.CanSeek; } }
        override public bool CanWrite { get { return innerStream.CanWrite; } }
        override public long Length { get { return innerStream.Length; } }
        override public long Position { get { return innerStream.Position; } set { innerStream.Position = value; } }

        override public void Close() { innerStream.Close(); }
        override public void Flush() { innerStream.Flush(); }

        override public long Seek(long offset, SeekOrigin origin)
        {
            return innerStream.Seek(offset, origin);
        }
        override public void SetLength(long value)
        {
            innerStream.SetLength(value);
        }

        override public int Read(byte[] buffer, int offset, int count)
        {
            return innerStream.Read(buffer, offset, count);
        }
        /// <summary>
        /// The first call builds one buffer and writes it in a single call, so the header and the
        /// first payload leave together. The buffer holds a zero byte, the hostname length as two
        /// big-endian bytes, the hostname, then the caller's data.
        /// </summary>
        override public void Write(byte[] buffer, int offset, int count)
        {
            if (!HostnamePrepended)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.WriteByte(0);
                    // HostToNetworkOrder puts the value in big-endian order before BitConverter
                    // takes its two bytes. A 10-character hostname yields 0x00 0x0A on any host.
                    ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)hostname.Length)), 0, 2);

                    ms.Write(UTF8Encoding.UTF8.GetBytes(hostname), 0, hostname.Length);
                    ms.Write(buffer, offset, count);
                    byte[] output = ms.ToArray();
                    innerStream.Write(output, 0, output.Length);
                    innerStream.Flush();
                    HostnamePrepended = true;
                }
            }
            else
            {
                innerStream.Write(buffer, offset, count);
            }
        }
        override public IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, Object state)
        {
            return innerStream.BeginRead(buffer, offset, count, callback, state);
        }

        override public int EndRead(IAsyncResult asyncResult)
        {
            return innerStream.EndRead(asyncResult);
        }
    }
}
