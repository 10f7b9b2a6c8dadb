/*
 * Relays bytes between a parent process and the network. LocalToRemote sends a handshake line,
 * then frames each chunk read from UnisonToClientStream onto ClientToNetworkStream. RemoteToLocal
 * chains asynchronous reads of NetworkToClientStream; its callback parses frames, answers pings
 * and forwards payloads to ClientToUnisonStream. The streams and the handshake strings must be set
 * first, and the two directions run on separate threads that share one network write lock. A
 * failed read or write, or an unknown channel, logs an error and ends the process with exit code
 * 1. AsyncWriteStream queues a stream's writes and flushes for one background task to perform in
 * order.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Text;
using SSLTunnel.Decryption;

namespace SSLTunnel
{
	public class Tunnel
	{

        /// <summary>
        /// These streams are set through the properties below before LocalToRemote or RemoteToLocal
        /// runs. They are used only through the helpers below: UnisonToClient is read,
        /// ClientToNetwork is written, NetworkToClient is read asynchronously and ClientToUnison is
        /// written.
        /// </summary>
        private Stream _objUnisonToClientStream = null;
		private Stream _objClientToNetworkStream = null;
		private Stream _objNetworkToClientStream = null;
		private Stream _objClientToUnisonStream = null;

        private int _intLogCounterUnisonToClient = 0;
        private int _intLogCounterClientToNetwork = 0;
        private int _intLogCounterNetworkToClient = 0;
        private int _intLogCounterClientToUnison = 0;

		/// <summary>
		/// LocalToRemote joins these with spaces into its handshake line. A null one contributes an
		/// empty string, which leaves two spaces in a row.
		/// </summary>
		private string _strClientVersion = null;
		private string _strUnisonVersion = null;
		private string _strFileserver = null;
		private string _strLocationid = null;
		private string _strSyncToken = null;


        private readonly string AppName;

		/// <summary>
		/// Local reads use PACKET_SIZE - 10 bytes, so a frame stays under this size: 65526 payload
		/// bytes + 5 header bytes = 65531.
		/// </summary>
		private static readonly int PACKET_SIZE = 65536;
		/// <summary>
		/// Parser state for processRemoteToLocalBuffer. It is kept between calls so that a frame
		/// split across network reads continues where it stopped; channel -1 means the next byte is
		/// a channel byte. These fields are static, so every Tunnel in the process shares them.
		/// </summary>
		private static int headerLength = 0;
		private static readonly byte[] header = new byte[4];
		private static int channel = -1;
		private static int payloadLength = 0;
		/// <summary>
		/// Serializes network writes, which come both from the LocalToRemote loop and from ping
		/// replies sent on the read callback.
		/// </summary>
		private readonly object objSyncBlock = new object();


		public Tunnel(string appname)
		{
			AppName = appname;
        }
		#region De-/Encryption
		public Stream UnisonToClientStream
		{
			get { return _objUnisonToClientStream; }
			set { _objUnisonToClientStream = value; }
		}
		public Stream ClientToNetworkStream
		{
			get { return _objClientToNetworkStream; }
			set { _objClientToNetworkStream = value; }
		}
		public Stream NetworkToClientStream
		{
			get { return _objNetworkToClientStream; }
			set { _objNetworkToClientStream = value; }
		}
		public Stream ClientToUnisonStream
		{
			get { return _objClientToUnisonStream; }
			set { _objClientToUnisonStream = value; }
		}
        #endregion


        public string ClientVersion
        {
			get { return _strClientVersion; }
			set { _strClientVersion = value; }
		}

		public string Fileserver
		{
			get { return _strFileserver; }
			set { _strFileserver = value; }
		}

        public string Locationid
        {
			get { return _strLocationid; }
			set { _strLocationid = value; }
		}

        public string SyncToken
        {
			get { return _strSyncToken; }
			set { _strSyncToken = value; }
		}

        public string UnisonVersion
        {
			get { return _strUnisonVersion; }
			set { _strUnisonVersion = value; }
		}

		/// <summary>
		/// Blocks until the local stream ends. It sends the handshake line first, then one frame
		/// per local read, until a read returns 0.
		/// </summary>
		public void LocalToRemote()
		{
			try
			{
				// Handshake: this assembly's version followed by ClientVersion, Fileserver,
				// Locationid, UnisonVersion, SyncToken and the OS tag, space-separated, UTF-8
				// encoded and ending in a newline.
				byte[] buf = Encoding.UTF8.GetBytes(Assembly.GetExecutingAssembly().GetName().Version.ToString() + " " + ClientVersion + " " + Fileserver + " " + Locationid + " " + UnisonVersion + " " + SyncToken + " " + GetOS() + "\n");
				writeClientToNetwork(buf, 0, buf.Length);

				buf = new Byte[PACKET_SIZE - 10];
				int len = readUnisonToClient(buf);
				while (len > 0)
				{
					// Frame layout: channel byte, 4-byte length, payload. Example: a 300-byte read
					// gives a 305-byte packet starting 1, 0x2C, 0x01, 0, 0 on a little-endian
					// machine, which is the order the receiving parser assembles.
					byte[] packet = new Byte[len + 5];
					packet[0] = 1; // channel
					Array.Copy(BitConverter.GetBytes(len), 0, packet, 1, 4);
					Array.Copy(buf, 0, packet, 5, len);
					writeClientToNetwork(packet, 0, packet.Length);

					len = readUnisonToClient(buf);
				}
			}
			catch (Exception e)
			{
				Log.error("Writing to network failed: Exit", e);
				System.Environment.Exit(1);
			}
		}

        /// <summary>
        /// Only starts the first read and then returns. The callback then keeps exactly one read
        /// outstanding, so chunks are parsed in arrival order and the same buffer can be reused.
        /// </summary>
        public void RemoteToLocal()
        {
            try
            {
                // Start the asynchronous read of the first packet and callback
                byte[] buf = new byte[PACKET_SIZE];
                NetworkToClientStream.BeginRead(buf, 0, buf.Length, new AsyncCallback(NetworkToClientReadCallback), buf);
            }
            catch (Exception e)
            {
                Log.error("First network read failed: Exit", e);
                System.Environment.Exit(1);
            }
        }

        public void NetworkToClientReadCallback(IAsyncResult ar)
        {
            try
            {
                // Stream.EndRead(ar) returns the actual bytes read here. It blocks as
                // long as necessary (if not eventually times out).
                int len = NetworkToClientStream.EndRead(ar);

                if (len > 0)
                {
                    // The IAsyncResult, ar, has access to this state object, which
                    // has all information available to process this data.
                    byte[] buf = (byte[])ar.AsyncState;

                    Log.traceNetworkToClient(buf, len);
                    // The whole chunk is parsed before the next read is started, so the shared
                    // buffer is never overwritten while it is still in use.
                    processRemoteToLocalBuffer(buf, len);

                    //  Initiate the next asynchronous read acting on the next block of
                    // data available on the data stream (or timeout).
                    NetworkToClientStream.BeginRead(buf, 0, buf.Length, new AsyncCallback(NetworkToClientReadCallback), buf);
                }
                else
                {
                    // A read of 0 bytes means the server closed the connection.
                    Log.error("Connection was closed by server: Exit", null);
                    System.Environment.Exit(1);
                }
            }
            catch (Exception e)
            {
                Log.error("Network read failed: Exit", e);
                System.Environment.Exit(1);
            }
        }
		/// <summary>
		/// Parses a network chunk one state at a time: a channel byte; then, for channel 1, a
		/// 4-byte little-endian length and that many payload bytes, which are forwarded to
		/// ClientToUnisonStream. Channel 0 is a ping with no header or payload.
		/// </summary>
		private void processRemoteToLocalBuffer(Byte[] buffer, int bytesRead)
		{
			//Parse messages and put on channels
			int j = 0;
			while (j < bytesRead)
			{
				if (payloadLength == 0)
				{
					// A channel byte is read only at a frame start. While a header is half read,
					// channel keeps its value, so the remaining header bytes are taken from this
					// buffer.
					if (headerLength == 0 && channel < 0)
					{
						channel = buffer[j++];
					}
					switch (channel)
					{
						// A ping is answered with a single zero byte, which is itself a channel-0
						// frame.
						case 0:
                            Log.info("Network check: ok");
                            //ping:
                            writePingBack();
                            channel = -1; //continue as if containing 0 bytes of payload
                            break;
                        case 1:
                            //unison:
							while (j < bytesRead && headerLength < 4)
							{
								// Header bytes may arrive split across reads; headerLength counts
								// the bytes already stored.
								header[headerLength++] = buffer[j++];
							}
							if (headerLength == 4)
							{
								// Little-endian assembly. Example: bytes 0x2C, 0x01, 0, 0 give 44
								// + 256 = 300.
								payloadLength = header[0];
								payloadLength += header[1] << 8;
								payloadLength += header[2] << 16;
								payloadLength += header[3] << 24;
								headerLength = 0;
							}
							break;
						default:
							//exit:
							Log.error("Unexpected response from network (unknown channel): Exit", null);
							// The unparsed chunk is saved as unknown_channel.log in the Logs
							// folder under AppName in the local application data folder, replacing
							// any earlier file of that name, before the process exits.
							FileStream outfile = File.Create(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar + AppName + System.IO.Path.DirectorySeparatorChar + "Logs" + System.IO.Path.DirectorySeparatorChar + "unknown_channel.log");
							outfile.Write(buffer, 0, bytesRead);
							outfile.Close();

							System.Environment.Exit(1);
							break;
					}
				}
				else
				{

					// The payload runs past this chunk: forward what is here and carry the rest in
					// payloadLength. Example: with 300 bytes due and 120 left in the buffer, 120
					// are forwarded and 180 wait for the next read.
					if (payloadLength > bytesRead - j)
					{
                        writeClientToUnison(buffer, j, bytesRead - j);
						payloadLength = payloadLength - (bytesRead - j);
						j = j + (bytesRead - j);
					}
					else
					{
                        // The payload ends inside this chunk: forward exactly the remainder, then
                        // reset channel so the following byte starts a new frame.
                        writeClientToUnison(buffer, j, payloadLength);
						j = j + payloadLength;
						payloadLength = 0;
						channel = -1;
					}
				}
			}
		}

		//ping:
		private void writePingBack()
		{
			// A new byte array is zero-filled, so the reply is the byte 0.
			byte[] buf = new Byte[1];
			writeClientToNetwork(buf, 0, 1);
		}

		//read from unison
		private int readUnisonToClient(Byte[] buffer)
		{
			try
			{
				// Returns the count read, at most the buffer size. A return of 0 at end of stream
				// ends the LocalToRemote loop.
				return UnisonToClientStream.Read(buffer, 0, buffer.Length);
			}
			catch (Exception e)
			{
				Log.error("Reading from parent process failed: Exit", e);
                System.Environment.Exit(1);
			}

            return 0;
		}

        //write to network
        private void writeClientToNetwork(Byte[] buffer, int idx, int length)
		{
			try
			{
                // Holding the lock across Write keeps a frame from one thread from interleaving
                // with a ping reply from the other thread.
                lock (objSyncBlock)
				{
					ClientToNetworkStream.Write(buffer, idx, length);
					Log.traceClientToNetwork(buffer, length);
				}
			}
			catch (Exception e)
			{
                Log.error("Writing to network failed: Exit", e);
                System.Environment.Exit(1);
			}
        }

        //read from network -> write to unison
        private void writeClientToUnison(Byte[] buffer, int idx, int length)
		{
			try
			{
				ClientToUnisonStream.Write(buffer, idx, length);
			}
			catch (Exception e)
			{
                Log.error("Writing to parent process failed: Exit", e);
                System.Environment.Exit(1);
			}
        }

        //local platform
        private String GetOS()
        {
            // The runtime reports macOS as PlatformID.Unix, never as MacOSX.
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "mac" : "win";
        }
    }

    /// <summary>
    /// AsyncWriteStream - Wrapper class for Streams to provide simple Async Writes with queued flushes
    /// </summary>
    public class AsyncWriteStream : Stream
    {
        #region AsyncTask Internal Class

        /// <summary>
        /// A queue entry: either a Flush, or a Write together with its own copy of the data.
        /// </summary>
        private class AsyncTask
        {
            private readonly StreamTask _task;

            public enum StreamTask
            {
                Flush,
                Write
            }

            public AsyncTask(StreamTask pTask)
            {
                _task = pTask;
            }

            public AsyncTask(StreamTask pTask, byte[] pData)
                : this(pTask)
            {
                _data = pData;
            }

            public StreamTask Task
            {
                get { return _task; }
            }

            private readonly byte[] _data;

            public byte[] Data
            {
                get
                {
                    // Reading Data on a Flush task throws, so the consumer reads Data only after
                    // checking Task.
                    if (Task == StreamTask.Write)
                    {
                        return _data;
                    }
                    else
                    {
                        throw new NotSupportedException("Only Write Tasks have data..");
                    }
                }
            }
        }

        #endregion

        private readonly Stream _innerStream;
        private readonly System.Collections.Concurrent.BlockingCollection<AsyncTask> _buffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncWriteStream"/> class.
        /// </summary>
        /// <param name="innerStream">The inner stream.</param>
        /// <param name="pBufferWrites">If true, the queue is unbounded; otherwise it holds at most one pending task.</param>
        public AsyncWriteStream(Stream innerStream, Boolean pBufferWrites)
        {
            _innerStream = innerStream;
            // Without buffering the bound is 1, so Add in Write or Flush blocks while one task is
            // still queued and not yet taken.
            if (pBufferWrites)
            {
                _buffer = new System.Collections.Concurrent.BlockingCollection<AsyncTask>(new System.Collections.Concurrent.ConcurrentQueue<AsyncTask>());
            }
            else
            {
                _buffer = new System.Collections.Concurrent.BlockingCollection<AsyncTask>(new System.Collections.Concurrent.ConcurrentQueue<AsyncTask>(), 1);
            }

            //Launch the Consumer.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // A single consumer task drains the queue, so writes and flushes reach the inner
                // stream in the order they were added.
                while (!_buffer.IsCompleted)
                {
                    // Close while the queue is empty ends the wait: TryTake returns false where Take throws.
                    AsyncTask currWrite;
                    if (!_buffer.TryTake(out currWrite, System.Threading.Timeout.Infinite))
                        break;
                    if (currWrite.Task == AsyncTask.StreamTask.Flush)
                    {
                        _innerStream.Flush();
                    }
                    else if (currWrite.Task == AsyncTask.StreamTask.Write)
                    {
                        _innerStream.Write(currWrite.Data, 0, currWrite.Data.Length);
                    }
                }
                // Reached when the loop ends after Close and an empty queue, so the inner stream
                // is closed only after every queued task has run.
                _innerStream.Close();
            }).ContinueWith(t =>
            {
                // A failed write or flush ends the stream, so later writes fail at once instead of
                // waiting on a queue that nobody empties.
                Log.error("Writing to the stream failed", t.Exception);
                _buffer.CompleteAdding();
            }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        #region Overrides of Stream

        public override bool CanRead
        {
            get
            {
                return _innerStream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return _innerStream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return _innerStream.CanWrite;
            }
        }

        public override long Length
        {
            get
            {
                return _innerStream.Length;
            }
        }

        public override long Position
        {
            get
            {
                return _innerStream.Position;
            }
            set
            {
                _innerStream.Position = value;
            }
        }

        public override void Close()
        {
            // Returns at once: queued tasks still run, and the consumer closes the inner stream
            // afterwards. Write or Flush after this throws InvalidOperationException from Add.
            _buffer.CompleteAdding();
        }

        public override void Flush()
        {
            // Queued like a write, so the flush happens after all writes added before it. The call
            // does not wait for the flush to finish.
            _buffer.Add(new AsyncTask(AsyncTask.StreamTask.Flush));
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _innerStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _innerStream.SetLength(value);
        }

        /// <summary>
        /// Reads, seeks, length and position go straight to the inner stream without the queue, so
        /// they do not wait for pending writes.
        /// </summary>
        public override Int32 Read(byte[] buffer, Int32 offset, Int32 count)
        {
            return _innerStream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, Int32 offset, Int32 count)
        {
            // Copies the bytes so the caller may reuse its buffer as soon as Write returns.
            // Example: offset 10 and count 5 queue a new 5-byte array.
            byte[] currData = new byte[count];
            Buffer.BlockCopy(buffer, offset, currData, 0, count);
            _buffer.Add(new AsyncTask(AsyncTask.StreamTask.Write, currData));
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return _innerStream.BeginRead(buffer, offset, count, callback, state);
        }

        public override Int32 EndRead(IAsyncResult asyncResult)
        {
            return _innerStream.EndRead(asyncResult);
        }

        #endregion


    }


}
