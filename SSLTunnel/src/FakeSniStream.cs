using System;
using System.IO;
using System.Net;
using System.Text;

namespace SSLTunnel
{
    public class FakeSniStream : Stream
    {
        private Stream s;
        private String h;
        private bool HostnamePrepended;

        public FakeSniStream(Stream innerStream, String hostname)
        {
            s = innerStream;
            h = hostname;
        }

        override public bool CanRead { get { return s.CanRead; } }
        override public bool CanSeek { get { return s.CanSeek; } }
        override public bool CanWrite { get { return s.CanWrite; } }
        override public long Length { get { return s.Length; } }
        override public long Position { get { return s.Position; } set { s.Position = value; } }

        override public void Close() { s.Close(); }
        override public void Flush() { s.Flush(); }

        override public long Seek(long offset, SeekOrigin origin)
        {
            return s.Seek(offset, origin);
        }
        override public void SetLength(long value)
        {
            s.SetLength(value);
        }

        override public int Read(byte[] buffer, int offset, int count)
        {
            return s.Read(buffer, offset, count);
        }
        override public void Write(byte[] buffer, int offset, int count)
        {
            if (!HostnamePrepended)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.WriteByte(0);
                    ms.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)h.Length)), 0, 2);

                    ms.Write(UTF8Encoding.UTF8.GetBytes(h), 0, h.Length);
                    ms.Write(buffer, offset, count);
                    byte[] output = ms.ToArray();
                    s.Write(output, 0, output.Length);
                    s.Flush();
                    HostnamePrepended = true;
                }
            }
            else
            {
                s.Write(buffer, offset, count);
            }
        }
        override public IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, Object state)
        {
            return s.BeginRead(buffer, offset, count, callback, state);
        }

        override public int EndRead(IAsyncResult asyncResult)
        {
            return s.EndRead(asyncResult);
        }
    }
}
