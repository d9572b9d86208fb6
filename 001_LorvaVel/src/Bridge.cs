/*
 * Maintains one TCP conversation with a remote host using a half-duplex model, where the client is
 * either in Send state or in Receive state. Allocate (or Connect) opens the socket and runs a
 * fixed logon handshake. That handshake can negotiate DES or Twofish, swap in a session key, and
 * leaves the conversation in Send state. Send queues or transmits data according to SendType, and
 * each chunk goes out as frames behind a 20-byte data header, compressed and encrypted when the
 * server's options ask for it. Receive reads headers and payloads through the shared
 * ReceiveBuffer, and a turnaround flag from the peer moves the state back to Send. Changing
 * ConversationState to Receive is what flushes the send queue, and connection settings are frozen
 * while a socket is connected.
 */
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LorvaVel
{
	//  This class represents a Bridge instance and its major public
	//  interfaces.
	internal class Bridge : IDisposable
	{
		#region Constant fields

		/// <summary>
		/// Fixed name written into the request header's systemName. Padded to 18 bytes, it also
		/// seeds the common crypto key.
		/// </summary>
		private const string p_defaultSystemName = "__LUHPP";

		/// <summary>
		/// Used both as the common key length and as the cryptographer's BlockSize during logon.
		/// </summary>
		private const int p_cryptoKeyLen = 128;

		/// <summary>
		/// Algorithm codes the server may offer, compared case-insensitively. Only the DES and
		/// Twofish codes produce a cryptographer; the none code is accepted and leaves
		/// p_cryptographer null.
		/// </summary>
		private const string p_cryptoAlgorithmNone = "NON";

		private const string p_cryptoAlgorithmDES = "DES";

		private const string p_cryptoAlgorithmTwofish = "TWF";

		#endregion

		#region Static And Constant Fields

		/// <summary>
		/// Shared by all instances and used only to build debug hex dumps of sent, received and
		/// buffered bytes.
		/// </summary>
		private static readonly HexDumper p_hexDumper = new HexDumper();

		#endregion

		#region Constructors

		/// <summary>
		/// Main constructor; every other constructor chains here. The logger is assigned first so
		/// that the Begin/End traces and the ReceiveBuffer use it. Settings go through their
		/// property setters, so passing true for useIPV6 or useKerberos throws
		/// NotImplementedException. CheckNotConnected always passes here because no socket exists
		/// yet.
		/// </summary>
		public Bridge
		(
			string tcpHostName,
			int tcpPort,
			bool tcpNoDelay,
			bool tcpKeepAlive,
			bool useIPV6,
			bool useKerberos,
			Logger log
		)
		{
			this.Log = log;

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.Bridge", "Begin.");
			}

			// Built before any setter runs. The Log setter above skipped the buffer because it was
			// still null, so the buffer is given p_log directly.
			p_receiveBuffer = new ReceiveBuffer(p_log);

			this.TcpHostName = tcpHostName;
			this.TcpPort = tcpPort;
			this.TcpNoDelay = tcpNoDelay;
			this.TcpKeepAlive = tcpKeepAlive;
			this.UseIPV6 = useIPV6;
			this.UseKerberos = useKerberos;

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.Bridge", "End.");
			}
		}

		/// <summary>
		/// The shorter overloads default tcpNoDelay to true and tcpKeepAlive and useKerberos to
		/// false.
		/// </summary>
		public Bridge
		(
			string tcpHostName,
			int tcpPort,
			bool useIPV6,
			Logger log
		) : this(tcpHostName, tcpPort, true, false, useIPV6, false, log)
		{
		}

		public Bridge
		(
			string tcpHostName,
			int tcpPort,
			bool useIPV6
		) : this(tcpHostName, tcpPort, true, false, useIPV6, false, null)
		{
		}

		public Bridge
		(
			string tcpHostName,
			int tcpPort,
			Logger log
		) : this(tcpHostName, tcpPort, true, false, false, false, log)
		{
		}

		public Bridge
		(
			string tcpHostName,
			int tcpPort
		) : this(tcpHostName, tcpPort, true, false, false, false, null)
		{
		}

		/// <summary>
		/// Leaves the host null and the port 0, so both must be set before Allocate can connect.
		/// </summary>
		public Bridge() : this(null, 0, true, false, false, false, null)
		{
		}

		#endregion

		#region Class destructor (Finalize)

		/// <summary>
		/// The finalizer passes false, so it never closes the socket; only Dispose() does that.
		/// </summary>
		~Bridge()
		{
			this.Dispose(false);
		}

		#endregion

		#region Implementation of IDisposable

		/// <summary>
		/// Closes the socket only on the explicit disposing path. p_disposed is set on either path,
		/// so a second call does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!p_disposed)
			{
				if (disposing && p_socket != null)
				{
					p_socket.Close();
					p_socket = null;

					if (p_log != null && p_log.IsLogging(LogLevel.Debug))
					{
						p_log.DoLog(LogLevel.Debug, "Bridge.Dispose", "Socket closed.");
					}
				}
			}

			p_disposed = true;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Fields

		private bool p_disposed;

		private Logger p_log;

		private string p_tcpHostName;

		private int p_tcpPort;

		private bool p_tcpKeepAlive;

		/// <summary>
		/// Starts true, matching the value every constructor passes.
		/// </summary>
		private bool p_tcpNoDelay = true;

		private bool p_useIPV6;

		private bool p_useKerberos;

		private ZenraVex.TraceFlags p_traceFlags;

		/// <summary>
		/// Largest payload in one frame; on the wire a frame is this plus the 20-byte data header.
		/// The MaxPacketSize setter keeps it within 16..32767.
		/// </summary>
		private int p_maxPacketSize = 1024;

		/// <summary>
		/// Holds Send or Receive. Changing it through the ConversationState property is what makes
		/// entering Receive flush the queue.
		/// </summary>
		private ZenraVex.ConversationState p_conversationState;

		private Socket p_socket;

		/// <summary>
		/// Null until the handshake creates a DES or Twofish instance. SendData and DoReceive need
		/// it whenever the Encryption option bit is set.
		/// </summary>
		private Crypto p_cryptographer;

		// Other members/variables.
		//
		private string p_tpName;

		private string p_userId;

		private string p_password;

		private ZenraVex.SendType p_sendType;

		private ZenraVex.ReceiveType p_receiveType;

		/// <summary>
		/// Copies of queued send chunks. DoFlush always holds back the last element, and only
		/// DoFlushAll sends it, so that chunk can carry SendReceived.
		/// </summary>
		private byte[][] p_bufferedSendData;

		/// <summary>
		/// Bytes read from the socket but not yet consumed. ReadIndex and RemainingRead track the
		/// unread part across calls, including partial headers left by immediate receives.
		/// </summary>
		private ReceiveBuffer p_receiveBuffer;

		// Flags
		//
		private ushort p_connectedVersion;

		/// <summary>
		/// Filled from the final logon acknowledgement and exposed only while connected through
		/// HostType, HostVersion and HostCodePage.
		/// </summary>
		private ZenraVex.HostTypes p_connectedHostType;

		private uint p_connectedHostVersion;

		private uint p_connectedCodePage;

		/// <summary>
		/// Copied from the server's first response, with Encryption added when a cryptographer is
		/// created. Its Compression and Encryption bits decide how SendData and DoReceive transform
		/// payloads.
		/// </summary>
		private ZenraVex.CryptoOptions p_connectedCryptoOptions;

		//	Supporting Members
		//
		private delegate int SocketOperationCaller
			(byte[] data, int offset, int count, SocketFlags flags);

		/// <summary>
		/// WaitForTurnaround makes this many extra attempts after the first, sleeping
		/// p_turnaroundRetryDelay milliseconds before each one. With the defaults that is 11 checks
		/// spread over about 10 seconds.
		/// </summary>
		private int p_turnaroundRetries = 10;

		private int p_turnaroundRetryDelay = 1000;

		#endregion

		#region Public properties

		/// <summary>
		/// Also passes the logger to the receive buffer, so its traces reach the same sink.
		/// </summary>
		public Logger Log
		{
			get
			{
				return p_log;
			}
			set
			{
				p_log = value;

				if (p_receiveBuffer != null)
				{
					p_receiveBuffer.Log = p_log;
				}
			}
		}

		public string TcpHostName
		{
			get
			{
				return p_tcpHostName;
			}
			set
			{
				// Every connection setting calls CheckNotConnected first, so each throws
				// AlreadyConnectedException while a socket is connected.
				this.CheckNotConnected();

				p_tcpHostName = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.TcpHostName", "TcpHostName = \"{0}\"", p_tcpHostName);
				}
			}
		}

		public int TcpPort
		{
			get
			{
				return p_tcpPort;
			}
			set
			{
				this.CheckNotConnected();

				p_tcpPort = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.TcpPort", "TcpPort = {0}", p_tcpPort);
				}
			}
		}

		public bool TcpNoDelay
		{
			get
			{
				return p_tcpNoDelay;
			}
			set
			{
				this.CheckNotConnected();

				p_tcpNoDelay = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.TcpNoDelay", "TcpNoDelay = {0}", p_tcpNoDelay);
				}
			}
		}

		public bool TcpKeepAlive
		{
			get
			{
				return p_tcpKeepAlive;
			}
			set
			{
				this.CheckNotConnected();

				p_tcpKeepAlive = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.TcpKeepAlive", "TcpKeepAlive = {0}", p_tcpKeepAlive);
				}
			}
		}

		/// <summary>
		/// Only false can be stored, and DoAllocate always opens an InterNetwork socket.
		/// </summary>
		public bool UseIPV6
		{
			get
			{
				return p_useIPV6;
			}
			set
			{
				this.CheckNotConnected();

				if (value)
				{
					throw new NotImplementedException("IPv6 is not supported.");
				}

				p_useIPV6 = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.UseIPV6", "UseIPV6 = {0}", p_useIPV6);
				}
			}
		}

		/// <summary>
		/// Only false can be stored, so the request header always asks for the IDPassword logon
		/// type.
		/// </summary>
		public bool UseKerberos
		{
			get
			{
				return p_useKerberos;
			}
			set
			{
				this.CheckNotConnected();

				if (value)
				{
					throw new NotImplementedException("Kerberos is not supported.");
				}

				p_useKerberos = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.UseKerberos", "UseKerberos = {0}", p_useKerberos);
				}
			}
		}

		/// <summary>
		/// The 16..32767 range bounds the frame payload. It also keeps req.maxSize (20 + value, at
		/// most 32787) within a ushort.
		/// </summary>
		public int MaxPacketSize
		{
			get
			{
				return p_maxPacketSize;
			}
			set
			{
				this.CheckNotConnected();

				if (value < 16 ||
					value > 32767)
				{
					throw new ArgumentOutOfRangeException(null, String.Format(
						CultureInfo.InvariantCulture,
						"Maximum packet size must be between {0} and {1} inclusively.",
						16,
						32767
					));
				}

				p_maxPacketSize = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.MaxPacketSize", "MaxPacketSize = {0}", p_maxPacketSize);
				}
			}
		}

		public ZenraVex.TraceFlags TraceFlags
		{
			get
			{
				return p_traceFlags;
			}
			set
			{
				this.CheckNotConnected();

				p_traceFlags = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.TraceFlags", "TraceFlags = {0}", p_traceFlags);
				}
			}
		}

		/// <summary>
		/// The same constant feeds the request header and the crypto key derivation.
		/// </summary>
		private static string SystemName
		{
			get
			{
				return p_defaultSystemName;
			}
		}

		/// <summary>
		/// Assigning the current value does nothing. Moving into Receive first flushes every queued
		/// chunk, with the last one flagged SendReceived. If that flush throws, the state is not
		/// changed.
		/// </summary>
		private ZenraVex.ConversationState ConversationState
		{
			get
			{
				return p_conversationState;
			}
			set
			{
				if (value != p_conversationState)
				{
					if (value == ZenraVex.ConversationState.Receive)
					{
						this.DoFlushForReceive();
					}

					p_conversationState = value;

					if (p_log != null && p_log.IsLogging(LogLevel.Debug))
					{
						p_log.DoLog(LogLevel.Debug, "Bridge.ConversationState", "ConversationState = {0}", p_conversationState);
					}
				}
			}
		}
		#endregion

		#region Physical connection checking

		/// <summary>
		/// Probes the link by sending a zero-byte buffer in non-blocking mode and returns true if
		/// that succeeds. A SocketException releases the socket without logging and returns false,
		/// and a null or unconnected socket returns false without probing. The blocking mode is
		/// restored only if the socket was not released meanwhile.
		/// </summary>
		public bool CheckPhysicazenraVexion()
		{
			Socket sock = p_socket;
			bool result = false;

			if (sock != null && sock.Connected)
			{
				bool blocking = sock.Blocking;

				try
				{
					byte[] data = new byte[1];
					sock.Blocking = false;

					sock.Send(data, 0, SocketFlags.None);
					result = true;
				}
				catch (SocketException)
				{
					this.Deallocate(true);
				}
				finally
				{
					if (p_socket == sock)
					{
						sock.Blocking = blocking;
					}
				}
			}

			return result;
		}
		#endregion

		#region Connection state checking
		/// <summary>
		/// Depends on Socket.Connected, which reflects the last I/O operation.
		/// CheckPhysicazenraVexion can be used to refresh it with a probe.
		/// </summary>
		public bool Connected
		{
			get
			{
				return (p_socket != null && p_socket.Connected);
			}
		}

		private void CheckConnected()
		{
			if (!this.Connected)
			{
				throw new ZenraVex.NotConnectedException();
			}
		}

		private void CheckNotConnected()
		{
			if (this.Connected)
			{
				throw new ZenraVex.AlreadyConnectedException();
			}
		}
		#endregion

		#region Connect

		/// <summary>
		/// Stores the target name and credentials through their setters, then runs Allocate. A
		/// setter failure is logged and rethrown before any socket is opened. Such failures are:
		/// already connected, a user id over 32 UTF-8 bytes, or a password over 256 characters.
		/// </summary>
		public void Connect
		(
			string tpName,
			string userId,
			string password
		)
		{
			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.Connect", "Begin.");
			}

			try
			{
				this.CheckNotConnected();

				this.TPName = tpName;
				this.UserId = userId;
				this.Password = password;
			}
			catch (Exception e)
			{
				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.Connect", "Exception occurred.\n{0}", e);
				}

				throw;
			}

			this.Allocate();

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.Connect", "End.");
			}
		}

		/// <summary>
		/// Same as Deallocate(): closes the socket without flushing queued send data.
		/// </summary>
		public void Disconnect()
		{
			this.Deallocate();
		}
		#endregion

		#region Socket-supporting methods

		/// <summary>
		/// Loops until count bytes have moved, advancing the offset by each partial result. On a
		/// blocking socket a zero result throws SocketException. On a non-blocking socket it
		/// retries up to 10 times with a 1-second sleep, and any progress resets the counter.
		/// Returns the bytes completed, which callers compare against count. Example: count 100,
		/// calls returning 60 then 40, returns 100.
		/// </summary>
		private static int DoSocketOperation
		(
			Socket sock,
			SocketOperationCaller socketOperationCall,
			string caller,
			string remarkHeader,
			byte[] data,
			int offset,
			int count,
			Logger log
		)
		{
			int c = 0;
			int offset1 = offset;
			int count1 = count;
			int cCompleted = 0;

			while (count1 > 0)
			{
				int cc = socketOperationCall(data, offset1, count1,
					SocketFlags.None);
				
				// Each dump covers only the bytes this call actually moved.
				if (cc > 0)
				{
					if (log != null && log.IsLogging(LogLevel.Debug))
					{
						log.DoLog(LogLevel.Debug, caller, 
							remarkHeader + ":\n" +
							p_hexDumper.GetHexDump(data, offset1, cc)
						);
					}
				}

				if (cc > 0)
				{
					offset1 += cc;
					count1 -= cc;
					cCompleted += cc;
					c = 0;
				}
				else
				{
					// A blocking Receive returns zero only when the peer has shut down, so waiting
					// and retrying would not help.
					if (sock.Blocking)
					{
						throw new SocketException();
					}

					if (c < 10)
					{
						c++;

						if (log != null && log.IsLogging(LogLevel.Information))
						{
							log.DoLog(LogLevel.Information,
								caller, remarkHeader + ": Retry {0} of {1} times.",
								c, 10);
						}

						Thread.Sleep(1000);
					}
					else
					{
						if (log != null && log.IsLogging(LogLevel.Error))
						{
							log.DoLog(LogLevel.Error, caller,
								remarkHeader + ": Only {0} of {1} {2} done.",
								cCompleted, count, (cCompleted > 1 ? "bytes" : "byte"));
						}

						return cCompleted;
					}
				}
			}

			return cCompleted;
		}

		/// <summary>
		/// sock.Send and sock.Receive bind to SocketOperationCaller by method-group conversion, so
		/// both share one retry and logging loop.
		/// </summary>
		internal static int SocketSend
		(
			Socket sock,
			byte[] data,
			int offset,
			int count,
			Logger log
		)
		{
			return DoSocketOperation(sock, sock.Send, "Bridge.SocketSend",
				"Send", data, offset, count, log);
		}

		internal static int SocketReceive
		(
			Socket sock,
			byte[] data,
			int offset,
			int count,
			Logger log
		)
		{
			return DoSocketOperation(sock, sock.Receive, "Bridge.SocketReceive",
				"Receive", data, offset, count, log);
		}

		#endregion

		#region Packet transmission

		/// <summary>
		/// Marshals the struct to bytes through DataHelper and writes them all. The returned byte
		/// count is not checked by any caller in this class.
		/// </summary>
		private int DoSendPacket(object theStruct)
		{
			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.DoSendPacket", "Send: {0}", theStruct);
			}

			byte[] bytes = DataHelper.StructureToBytes(theStruct);

			return SocketSend(p_socket, bytes, 0, bytes.Length, p_log);
		}

		private int DoSendData(byte[] data, int offset, int count)
		{
			return SocketSend(p_socket, data, offset, count, p_log);
		}

		private int DoSendData(byte[] data)
		{
			return this.DoSendData(data, 0, data.Length);
		}

		/// <summary>
		/// Reads exactly the marshalled size of theType and rebuilds the struct. A short read
		/// throws instead of returning a partly filled struct.
		/// </summary>
		private object DoReceivePacket(Type theType)
		{
			int len = DataHelper.SizeOf(theType);
			byte[] data = new byte[len];
			int received = SocketReceive(p_socket, data, 0, len, p_log);

			if (received != len)
			{
				throw new ZenraVex.ProductSpecificErrorException(
					"Received not enough dataStruct."
				);
			}

			object result = DataHelper.BytesToStructure(data, theType);

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.DoReceivePacket",
					"Receive: {0}", result);
			}

			return result;
		}

		/// <summary>
		/// Builds the 1024-byte logon block. The password goes first, encoded as UTF-16 with each
		/// byte pair swapped, zero-padded to 512 bytes and passed through SimpleCrypt. The UTF-8
		/// user id follows at offset 512. Example: password "ab" becomes 00 61 00 62 before
		/// padding. The length field is always set to 769.
		/// </summary>
		private ZenraVex.Packet.LogOnData GetLogOnUserIdPassword()
		{
			byte[] passwordData = Encoding.Unicode.GetBytes(p_password);

			// Swapping each pair puts the high byte of every UTF-16 code unit first. UTF-16 always
			// gives an even byte count, so i + 1 stays in range.
			for (int i = 0; i < passwordData.Length; i += 2)
			{
				byte x = passwordData[i];
				passwordData[i] = passwordData[i + 1];
				passwordData[i + 1] = x;
			}

			// The Password setter caps the value at 256 characters, so 512 bytes always hold it,
			// and Resize pads with zeros.
			Array.Resize(ref passwordData, 512);

			SimpleCrypt.Encrypt(passwordData);

			byte[] userIdData = Encoding.UTF8.GetBytes(p_userId);
			ZenraVex.Packet.LogOnData result = new ZenraVex.Packet.LogOnData();

			result.content = new byte[2 * 512];
			result.length = 769;

			Array.Copy(passwordData, result.content, passwordData.Length);
			// The UserId setter caps the user id at 32 UTF-8 bytes, so it fits in the upper
			// 512-byte half.
			Array.Copy(userIdData, 0, result.content, 512, userIdData.Length);

			return result;
		}
		#endregion

		#region Cryptography support

		private static bool IsCryptoAlgorithmSupported(string algorithm)
		{
			return
			(
				algorithm.Equals(p_cryptoAlgorithmNone,
					StringComparison.InvariantCultureIgnoreCase) ||
				algorithm.Equals(p_cryptoAlgorithmDES,
					StringComparison.InvariantCultureIgnoreCase) ||
				algorithm.Equals(p_cryptoAlgorithmTwofish,
					StringComparison.InvariantCultureIgnoreCase)
			);
		}

		/// <summary>
		/// Returns null for the none code or any other value, which DoAllocate treats as no
		/// encryption.
		/// </summary>
		private static Crypto CreateCrypto(string algorithm)
		{
			if (algorithm.Equals(p_cryptoAlgorithmDES,
				StringComparison.InvariantCultureIgnoreCase))
			{
				return new CryptoDES();
			}

			if (algorithm.Equals(p_cryptoAlgorithmTwofish,
				StringComparison.InvariantCultureIgnoreCase))
			{
				return new CryptoTwofish();
			}

			return null;
		}

		/// <summary>
		/// Derives the fixed pre-session key. The first 17 bytes of the blank-padded system name
		/// are each mapped through ByteToHexDigit, and every remaining position gets
		/// ByteToHexDigit(0x46). With keyLen 128, positions 0..16 come from the name and 17..127
		/// from the fill byte. A keyLen under 17 simply truncates the name part.
		/// </summary>
		private static byte[] GetCommonCryptoKey(int keyLen)
		{
			if (keyLen <= 0)
			{
				throw new ArgumentOutOfRangeException("keyLen",
					"Invalid key length.");
			}

			byte[] key = new byte[keyLen];

			int k = 0;
			byte[] name = StringHelper.StringToBlankPaddedUTF8Bytes(
				Bridge.SystemName, 18);

			for (; k < 17 && k < keyLen; k++)
			{
				key[k] = (byte)DataHelper.ByteToHexDigit(name[k]);
			}

			byte h = (byte)DataHelper.ByteToHexDigit(0x46);

			while (k < keyLen)
			{
				key[k++] = h;
			}

			return key;
		}
		#endregion

		#region Allocate

		/// <summary>
		/// Connects and logs on, and requires that no socket is connected. On any failure the
		/// socket is closed and cleared without logging, then the error is rethrown;
		/// SocketException is first wrapped as ProductSpecificErrorException. This leaves Connected
		/// false, so a later Allocate starts from scratch.
		/// </summary>
		public void Allocate()
		{
			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.Allocate", "Begin.");
			}

			try
			{
				this.CheckNotConnected();

				try
				{
					this.DoAllocate();
				}
				catch (SocketException e)
				{
					this.Deallocate(true);

					throw new ZenraVex.ProductSpecificErrorException(
						"Network communication failure upon establishing connection.",
						e
					);
				}
				catch (Exception)
				{
					this.Deallocate(true);

					throw;
				}
			}
			catch (Exception e)
			{
				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.Allocate",
						"Exception occurred.\n{0}", e);
				}

				throw;
			}

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.Allocate", "End.");
			}
		}

		/// <summary>
		/// Runs the handshake in a fixed order: open the socket and send RequestHeader, then read
		/// ResponseHeader and send the crypto acknowledgement. Next it may receive and decrypt the
		/// session key, then sends LogOnData and reads the final Response. Each read expects an
		/// exact struct size, so one extra or missing packet shifts every later read. Cleanup after
		/// a failure is left to Allocate.
		/// </summary>
		private void DoAllocate()
		{
			//	No checking conducted.
			//
			if (p_socket != null)
			{
				p_socket.Close();

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.DoAllocate",
						"Existing socket closed.");
				}
			}

			p_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
				ProtocolType.Tcp);

			if (p_tcpNoDelay)
			{
				p_socket.SetSocketOption(SocketOptionLevel.Tcp,
					SocketOptionName.Debug, true);
			}

			if (p_tcpKeepAlive)
			{
				p_socket.SetSocketOption(SocketOptionLevel.Socket,
					SocketOptionName.KeepAlive, true);
			}

			//	Attempt to connect.
			//
			try
			{
				// On failure the reference is dropped, so Connected reports false.
				p_socket.Connect(p_tcpHostName, p_tcpPort);
			}
			catch (SocketException e)
			{
				p_socket = null;

				throw new ZenraVex.ProductSpecificErrorException
							(
								"Failed to connect to host.",
								e
							);
			}

			if (!p_socket.Connected)
			{
				p_socket = null;

				throw new ZenraVex.ProductSpecificErrorException
							(
								"Failed to connect to host."
							);
			}

			// In blocking mode DoSocketOperation treats a zero-byte transfer as an error rather
			// than retrying it.
			p_socket.Blocking = true;

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.DoAllocate",
					"Socket created, initialized and connected.");
			}

			ZenraVex.Packet.RequestHeader req = new ZenraVex.Packet.RequestHeader();

			req.version = 11;
			req.systemName = Bridge.SystemName;

			// The header carries blanks in place of the credentials plus only their lengths. The
			// real values travel later in LogOnData.
			req.SetUserId("          ");
			req.SetPassword("          ");

			req.tpName = p_tpName;
			// Advertises the largest frame: the 20-byte header plus the payload limit, which is
			// 1044 with the default of 1024.
			req.maxSize = (ushort)(20 + p_maxPacketSize);
			req.encryptFlags = 0;
			req.traceFlags = p_traceFlags;
			req.userIdLen = Encoding.UTF8.GetByteCount(p_userId);
			// passwordLen counts UTF-16 characters, while userIdLen counts UTF-8 bytes.
			req.passwordLen = p_password.Length;
			req.securityEncryptSize = 0;
			req.hostType = ZenraVex.HostTypes.None;
			req.hostVersion = 0;
			req.codePage = 0;
			req.errorCode = 0;
			req.logOnType = (p_useKerberos ? ZenraVex.LogOnTypes.Kerberos :
				ZenraVex.LogOnTypes.IDPassword);

			DoSendPacket(req);

			ZenraVex.Packet.ResponseHeader resp =
				(ZenraVex.Packet.ResponseHeader)DoReceivePacket(
					typeof(ZenraVex.Packet.ResponseHeader));

			// Every handshake reply must carry the LOGON id; any other id aborts the logon.
			if (resp.id != "LOGON")
			{
				throw new ZenraVex.ProductSpecificErrorException(
					"Invalid response received.");
			}

			// Success passes only when Kerberos was not requested, and Failure and Kerberos always
			// throw. Any other value falls through to the version check.
			switch (resp.response)
			{
				case ZenraVex.AcceptType.Success:
				{
					if (p_useKerberos)
					{
						throw new ZenraVex.SecurityNotValidException(
							"The client is expecting Kerberos but the server is not."
						);
					}

					break;
				}

				case ZenraVex.AcceptType.Failure:
				{
					throw new ZenraVex.ProductSpecificErrorException(
						"Request to connect was not accepted.");
				}

				case ZenraVex.AcceptType.Kerberos:
				{
					if (p_useKerberos)
					{
						throw new ZenraVex.ProductSpecificErrorException(
							"Kerberos is not supported."
						);
					}
					else
					{
						throw new ZenraVex.SecurityNotValidException(
							"The server is expecting Kerberos but the client is not."
						);
					}
				}
			}

			// Servers reporting a version below 0x0b (11, the version this side sends) are
			// rejected.
			if (resp.version < 0x0b)
			{
				throw new ZenraVex.ProductSpecificErrorException(
					"Older server version is not supported.");
			}

			p_connectedCryptoOptions = resp.cryptoOptions;

			// The acknowledgement echoes the server's header unchanged on success. For an
			// unsupported algorithm only the response field changes, and that refusal is sent
			// before the exception is thrown.
			ZenraVex.Packet.Response cryptoAck = new ZenraVex.Packet.Response();
			cryptoAck.header = resp;

			if (!IsCryptoAlgorithmSupported(resp.algorithm))
			{
				cryptoAck.header.response = ZenraVex.AcceptType.AlgorithmNotSupported;
				DoSendPacket(cryptoAck);

				throw new ZenraVex.ProductSpecificErrorException(
					String.Format(
						CultureInfo.InvariantCulture,
						"Cryptographic algorithm {0} is not supported.",
						resp.algorithm
					)
				);
			}
			else
			{
				DoSendPacket(cryptoAck);
			}

			// Built before the crypto branch, so the same block is either sent as built or
			// encrypted in place below.
			ZenraVex.Packet.LogOnData logonData = GetLogOnUserIdPassword();

			p_cryptographer = CreateCrypto(resp.algorithm);

			if (p_cryptographer != null)
			{
				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.DoAllocate",
						"Cryptographer ({0}) initialized.", p_cryptographer.Name);
				}

				p_connectedCryptoOptions |= ZenraVex.CryptoOptions.Encryption;

				// With a cipher, the server next sends a LogOnData whose content holds the session
				// key encrypted under the common key. Its length field is treated as a bit count,
				// hence the division by 8 below.
				ZenraVex.Packet.LogOnData clientSentData =
					(ZenraVex.Packet.LogOnData)DoReceivePacket(
						typeof(ZenraVex.Packet.LogOnData));

				byte[] key = GetCommonCryptoKey(p_cryptoKeyLen);

				p_cryptographer.BlockSize = p_cryptoKeyLen;

				if (p_cryptographer.Type == CryptoType.Twofish ||
					p_cryptographer.Type == CryptoType.TwofishLC)
				{
                    // Twofish gets a key length of key.Length / 4 (32 for the 128-byte key), while
                    // DES takes the whole array.
                    p_cryptographer.SetKey(key, 0, key.Length / 4);
				}
				else
				{
					p_cryptographer.SetKey(key);
				}

				// Example: a length field of 256 decrypts the first 32 bytes of content.
				byte[] decryptedData = p_cryptographer.Decrypt(
					clientSentData.content, 0, (int)clientSentData.length / 8);

				if (decryptedData == null)
				{
					if (p_log != null && p_log.IsLogging(LogLevel.Debug))
					{
						p_log.DoLog(LogLevel.Debug, "Bridge.DoAllocate",
							"Failed to decrypt session key.");
					}

					throw new ZenraVex.CorruptedCommunicationException();
				}
				else
				{
					// The decrypted session key replaces the common key for all later traffic,
					// using the same per-algorithm length rule.
					if (p_cryptographer.Type == CryptoType.Twofish ||
						p_cryptographer.Type == CryptoType.TwofishLC)
					{
						p_cryptographer.SetKey(decryptedData, 0, decryptedData.Length / 4);
					}
					else
					{
						p_cryptographer.SetKey(decryptedData);
					}
				}

                // Encrypts the first 544 bytes of the 1024-byte block. The result is padded back
                // to 1024 bytes for the fixed-size struct, and the length field stores the
                // encrypted byte count times 8.
                byte[] encryptedLogon = p_cryptographer.Encrypt(logonData.content, 0, 544);

                int totalLengthOfEncryptedLogon = encryptedLogon.Length;

				Array.Resize<byte>(ref encryptedLogon, 2 * 512);

				logonData.content = encryptedLogon;
				logonData.length = (uint)totalLengthOfEncryptedLogon * 8;
			}

			// Sent encrypted or as built, depending on whether a cryptographer was created.
			DoSendPacket(logonData);

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.DoAllocate",
					"Logon details sent.");
			}

			if (p_useKerberos)
			{
				throw new NotImplementedException("Kerberos is not supported.");
			}
			else
			{
				// The final reply must be LOGON/Success. It also carries the protocol version and
				// host details stored below.
				cryptoAck = (ZenraVex.Packet.Response)DoReceivePacket(typeof(ZenraVex.Packet.Response));

				if (cryptoAck.header.id != "LOGON" ||
					cryptoAck.header.response != ZenraVex.AcceptType.Success)
				{
					throw new ZenraVex.SecurityNotValidException("Log on failure.");
				}
			}

			p_connectedVersion = cryptoAck.header.version;
			p_connectedHostType = cryptoAck.hostType;
			p_connectedHostVersion = cryptoAck.hostVersion;
			p_connectedCodePage = cryptoAck.codePage;

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(
					LogLevel.Debug,
					"Bridge.DoAllocate",
					"Connection established: Connect(version={0}), Host(type=[{1}], version=0x{2:x}, codePage={3})",
					p_connectedVersion,
					p_connectedHostType,
					p_connectedHostVersion,
					p_connectedCodePage
				);
			}

			// A new connection begins in Send state; entering Send never triggers a flush.
			this.ConversationState = ZenraVex.ConversationState.Send;
		}
		#endregion

		#region Deallocate

		/// <summary>
		/// Closes and clears the socket and ignores a SocketException from Close. The send queue
		/// and receive buffer are left untouched.
		/// </summary>
		private void Deallocate(bool suppressLogging)
		{
			if (p_socket != null)
			{
				try
				{
					p_socket.Close();
				}
				catch (SocketException)
				{
				}

				p_socket = null;

				if (!suppressLogging && p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.Deallocate", "Done. (Socket closed)");
				}
			}
			else if (!suppressLogging && p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.Deallocate", "Done. (Socket already closed)");
			}
		}

		public void Deallocate()
		{
			this.Deallocate(false);
		}

		/// <summary>
		/// Releases the socket and then always throws DeallocatedAbendException, attaching the
		/// message and inner exception when given. The catch only logs and rethrows, so callers see
		/// the abend exception.
		/// </summary>
		private void DeallocateAbend
		(
			bool suppressLogging,
			string message,
			Exception innerException
		)
		{
			try
			{
				this.Deallocate(suppressLogging);

				if (message != null && innerException != null)
				{
					throw new ZenraVex.DeallocatedAbendException(
						message,
						innerException
					);
				}
				else if (message != null)
				{
					throw new ZenraVex.DeallocatedAbendException(message);
				}
				else
				{
					throw new ZenraVex.DeallocatedAbendException();
				}
			}
			catch (Exception e)
			{
				if (!suppressLogging && p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.DeallocateAbend", "Exception occurred.\n{0}", e);
				}

				throw;
			}
		}
		#endregion

		private void DeallocateAbend(string message, Exception innerException)
		{
			this.DeallocateAbend(false, message, innerException);
		}

		#region Public methods

		/// <summary>
		/// Connect sets TPName, UserId and Password through these setters, so all three can only
		/// change while disconnected.
		/// </summary>
		public string TPName
		{
			get
			{
				return p_tpName;
			}
			set
			{
				this.CheckNotConnected();

				p_tpName = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.TPName", "TPName = \"{0}\"", p_tpName);
				}
			}
		}

		public string UserId
		{
			get
			{
				return p_userId;
			}
			set
			{
				this.CheckNotConnected();

				// The limit counts UTF-8 bytes, not characters. Example: 11 three-byte characters
				// (33 bytes) are rejected even though they are only 11 characters.
				if (Encoding.UTF8.GetByteCount(value) > 32)
				{
					throw new ArgumentException(String.Format(
						CultureInfo.InvariantCulture,
						"Used ID is longer than {0} characters.",
						32
					));
				}

				p_userId = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.UserId", "UserId = \"{0}\"", p_userId);
				}
			}
		}

		/// <summary>
		/// Readable only from this class or subclasses. The 256-character limit exactly fills the
		/// 512-byte password area once the value is UTF-16 encoded.
		/// </summary>
		public string Password
		{
			protected get
			{
				return p_password;
			}
			set
			{
				this.CheckNotConnected();

				if (value != null && value.Length > 256)
				{
					throw new ArgumentException(String.Format(
						CultureInfo.InvariantCulture,
						"Password is longer than {0} characters.",
						256
					));
				}

				p_password = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.Password", "Password set.");
				}
			}
		}

		/// <summary>
		/// Can change at any time, even while connected, but undefined enum values are rejected.
		/// DoSend reads it to choose between queuing, flushing, turning the conversation around and
		/// deallocating.
		/// </summary>
		public ZenraVex.SendType SendType
		{
			get
			{
				return p_sendType;
			}
			set
			{
				if (!Enum.IsDefined(typeof(ZenraVex.SendType), value))
				{
					throw new ArgumentException("Invalid send type.");
				}

				p_sendType = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.SendType", "SendType = {0}", p_sendType);
				}
			}
		}

		/// <summary>
		/// In ReceiveImmediate mode DoReceive returns NoDataReceived instead of blocking when a
		/// full unit has not arrived.
		/// </summary>
		public ZenraVex.ReceiveType ReceiveType
		{
			get
			{
				return p_receiveType;
			}
			set
			{
				if (!Enum.IsDefined(typeof(ZenraVex.ReceiveType), value))
				{
					throw new ArgumentException("Invalid receive type.");
				}

				p_receiveType = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.ReceiveType", "ReceiveType = {0}", p_receiveType);
				}
			}
		}

		/// <summary>
		/// Valid only in Send state. The switch to Receive flushes the whole queue with the last
		/// chunk flagged SendReceived.
		/// </summary>
		public void PrepareToReceive()
		{
			this.CheckConnected();

			if (p_conversationState != ZenraVex.ConversationState.Send)
			{
				throw new ZenraVex.ProgramStateCheckException("Not send state.");
			}

			ConversationState = ZenraVex.ConversationState.Receive;
		}
		#endregion

		#region Implementation : Flush

		/// <summary>
		/// Appends a private copy of the caller's bytes and grows the array by one slot each call,
		/// so the caller can reuse its buffer at once.
		/// </summary>
		private void BufferSendData(byte[] data, int offset, int count)
		{
			if (p_bufferedSendData == null)
			{
				p_bufferedSendData = new byte[1][];
			}
			else
			{
				Array.Resize<byte[]>(ref p_bufferedSendData,
					(p_bufferedSendData.Length + 1));
			}

			p_bufferedSendData[p_bufferedSendData.Length - 1] = new byte[count];

			Array.Copy(data, offset, p_bufferedSendData[p_bufferedSendData.Length - 1],
				0, count);

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.BufferSendData",
					"Buffered Send Data:\n" +
					p_hexDumper.GetHexDump(p_bufferedSendData[p_bufferedSendData.Length - 1]));
			}
		}

		/// <summary>
		/// Sends every queued chunk except the last, which stays queued for a later DoFlushAll to
		/// flag. With one chunk or none, nothing is sent. Whether or not sending succeeds, the
		/// finally block leaves only the last chunk queued.
		/// </summary>
		private void DoFlush()
		{
			if (p_bufferedSendData != null && p_bufferedSendData.Length > 1)
			{
				// Example: queued chunks A, B and C send A and B and keep C.
				int cToFlush = p_bufferedSendData.Length - 1;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.DoFlush",
						"Begin. ({0} {1} to send)",
						cToFlush, (cToFlush > 1 ? "data packets" : "data packet"));
				}

				this.CheckConnected();

				int cSent = 0;

				try
				{
					for (int k = 0; k < cToFlush; k++)
					{
						this.SendData(p_bufferedSendData[k]);
						cSent += 1;
					}
				}
				catch
				{
					if (p_log != null && p_log.IsLogging(LogLevel.Debug))
					{
						p_log.DoLog(LogLevel.Debug, "Bridge.DoFlush",
							"{0} of {1} {2} sent.",
							cSent, cToFlush, (cSent > 1 ? "data packets" : "data packet")
						);
					}

					throw;
				}
				finally
				{
					p_bufferedSendData = new byte [1][]
					{ 
                        p_bufferedSendData[p_bufferedSendData.Length - 1]
                    };
				}

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.DoFlush", "End. ({0} {1} sent)",
						cSent, (cSent > 1 ? "data packets" : "data packet"));
				}
			}
			else
			{
				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.DoFlush", "No data to flush.");
				}
			}
		}

		/// <summary>
		/// Sends every queued chunk, adding SendReceived to the last one when setSendReceived is
		/// true. The queue is cleared even if a send throws, and a null queue makes this do
		/// nothing.
		/// </summary>
		private void DoFlushAll(bool setSendReceived)
		{
			if (p_bufferedSendData != null)
			{
				string caller = (setSendReceived ? "Bridge.DoFlushForReceive" : "Bridge.DoFlushAll");

				int cToFlush = p_bufferedSendData.Length;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, caller, "Begin. ({0} {1} to send)",
						cToFlush, (cToFlush > 1 ? "data packets" : "data packet"));
				}

				this.CheckConnected();

				int cSent = 0;

				try
				{
					for (int k = 0; k < cToFlush - 1; k++)
					{
						this.SendData(p_bufferedSendData[k]);
						cSent += 1;
					}

					// Only the final chunk can carry SendReceived, the same flag DoSendTurnaround
					// sends in an empty header.
					this.SendData(p_bufferedSendData[cToFlush - 1], setSendReceived);
					cSent += 1;
				}
				catch
				{
					if (p_log != null && p_log.IsLogging(LogLevel.Debug))
					{
						p_log.DoLog(LogLevel.Debug, caller, "{0} of {1} {2} sent.",
							cSent, cToFlush, (cSent > 1 ? "data packets" : "data packet"));
					}

					throw;
				}
				finally
				{
					p_bufferedSendData = null;
				}

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, caller, "End. ({0} {1} sent)",
						cSent, (cSent > 1 ? "data packets" : "data packet"));
				}
			}
		}

		private void DoFlushAll()
		{
			this.DoFlushAll(false);
		}

		private void DoFlushForReceive()
		{
			this.DoFlushAll(true);
		}

		/// <summary>
		/// Does nothing outside Send state. In Send state it still holds back the last queued
		/// chunk.
		/// </summary>
		public void Flush()
		{
			if (p_conversationState == ZenraVex.ConversationState.Send)
			{
				DoFlush();
			}
		}
		#endregion

		#region Implementation : Send

		/// <summary>
		/// A data header with no payload and only SendReceived set. SendData uses it when the
		/// flagged payload did not fit in one frame.
		/// </summary>
		private void DoSendTurnaround()
		{
			ZenraVex.Packet.DataHeader header = new ZenraVex.Packet.DataHeader((short)0);
			header.flags = ZenraVex.CommunicationFlags.SendReceived;

			DoSendPacket(header);
		}

		/// <summary>
		/// Transforms one chunk, then frames it. Compression runs before encryption, and dataLength
		/// keeps the original size while packetLength tracks the transformed size. The first frame
		/// carries the 20-byte header plus up to p_maxPacketSize bytes; later frames are bare
		/// continuation slices. Example with max 1024 and 2500 bytes: frames of 20+1024, 1024 and
		/// 452 bytes.
		/// </summary>
		private void SendData(byte[] data, int offset, int count, bool setSendReceived)
		{
			int dataLength = count;
			int packetLength = count;

			if ((p_connectedCryptoOptions & ZenraVex.CryptoOptions.Compression) != 0)
			{
				data = SimpleCompressor.Compress(data, offset, count);
				// The compressed data is a new array starting at index 0, so the offset resets.
				offset = 0;
				packetLength = data.Length;
			}

			if ((p_connectedCryptoOptions & ZenraVex.CryptoOptions.Encryption) != 0)
			{
				if (p_cryptographer == null)
				{
					throw new ZenraVex.ProductSpecificErrorException(
						"Cryptographer is missing.");
				}

				// Called once per payload here, and once per payload in DoReceive before
				// decrypting.
				p_cryptographer.UpdateCipher();

				data = p_cryptographer.Encrypt(data, 0, packetLength);
				offset = 0;
				packetLength = data.Length;
			}

			// Note at this point, the value of 'packetLength' could have changed
			// due to the encryption and/or compression of the original data.
			//
			int endOffset = offset + packetLength;
			int myOffset = offset;

			while (myOffset < endOffset)
			{
				int length = endOffset - myOffset;
				if (length > p_maxPacketSize)
				{
					length = p_maxPacketSize;
				}

				if (myOffset == offset)
				{
					// We will send data header and data.
					//
					byte[] pkg = new byte[20 + length];
					ZenraVex.Packet.DataHeader h =
						new ZenraVex.Packet.DataHeader((short)0);

					h.dataLen = dataLength;
					// compressedLen holds the transformed size whenever any crypto option is set,
					// and 0 otherwise. DoReceive prefers it over dataLen whenever it is non-zero.
					h.compressedLen = ((p_connectedCryptoOptions !=
						ZenraVex.CryptoOptions.None) ? packetLength : 0);

					// If the whole payload fits in the first frame, the flag goes on this header.
					// Otherwise an empty turnaround header follows the last frame.
					if (setSendReceived && packetLength <= p_maxPacketSize)
					{
						h.flags = ZenraVex.CommunicationFlags.SendReceived;
					}

					Array.Copy(DataHelper.StructureToBytes(h), pkg,
						20);
					Array.Copy(data, myOffset, pkg, 20, length);

					this.DoSendData(pkg);
				}
				else
				{
					this.DoSendData(data, myOffset, length);
				}

				// Steps by a full frame, so the last pass overshoots endOffset and ends the loop.
				myOffset += p_maxPacketSize;
			}

			if (setSendReceived && packetLength > p_maxPacketSize)
			{
				this.DoSendTurnaround();
			}
		}

		private void SendData(byte[] data, bool setSendReceived)
		{
			this.SendData(data, 0, data.Length, setSendReceived);
		}

		private void SendData(byte[] data)
		{
			this.SendData(data, 0, data.Length, false);
		}

		/// <summary>
		/// Rejects payloads over 32767 bytes. In Receive state it must first see a turnaround from
		/// the peer before moving to Send. Buffer mode only queues. The other modes flush
		/// everything queued first and then queue this chunk, so the newest chunk waits for a later
		/// flush or state change.
		/// </summary>
		private void DoSend(byte[] data, int offset, int count)
		{
			if (count > 32767)
			{
				throw new ArgumentException(String.Format(
					CultureInfo.InvariantCulture,
					"Sending too much data. Maximum allowed is {0} bytes.",
					32767
				));
			}

			if (p_conversationState == ZenraVex.ConversationState.Receive)
			{
				if (!WaitForTurnaround())
				{
					throw new ZenraVex.ProgramStateCheckException();
				}

				this.ConversationState = ZenraVex.ConversationState.Send;
			}

			if (p_sendType == ZenraVex.SendType.Buffer)
			{
				this.BufferSendData(data, offset, count);
			}
			else
			{
				this.DoFlushAll();
				this.BufferSendData(data, offset, count);
			}

			// SendAndPrepareToReceive moves to Receive, which flushes the queue with the last
			// chunk flagged. SendAndDeallocate flushes everything unflagged and closes the socket.
			if (p_sendType == ZenraVex.SendType.SendAndPrepareToReceive)
			{
				this.ConversationState = ZenraVex.ConversationState.Receive;
			}
			else if (p_sendType == ZenraVex.SendType.SendAndDeallocate)
			{
				this.DoFlushAll();
				this.Deallocate();
			}
		}

		/// <summary>
		/// Checks the connection and the byte range before DoSend. A SocketException releases the
		/// socket and becomes DeallocatedAbendException. Other exceptions pass through with the
		/// connection left open.
		/// </summary>
		public void Send(byte[] data, int offset, int count)
		{
			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.Send", "Begin. ({0} {1})",
					count, (count > 1 ? "bytes" : "byte"));
			}

			this.CheckConnected();

			DataHelper.CheckBytesRange(data, offset, count);

			try
			{
				DoSend(data, offset, count);
			}
			catch (SocketException e)
			{
				this.DeallocateAbend(
					"Network communication failure upon sending data.", e
				);
			}

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.Send", "End. ({0} {1})",
					count, (count > 1 ? "bytes" : "byte"));
			}
		}

		/// <summary>
		/// Same path as the ranged overload, plus an explicit null check. The Begin log line runs
		/// before that check, so it computes a null-tolerant length.
		/// </summary>
		public void Send(byte[] data)
		{
			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				int length = (data == null ? 0 : data.Length);
				p_log.DoLog(LogLevel.Debug, "Bridge.Send", "Begin. ({0} {1})",
					length, (length > 1 ? "bytes" : "byte"));
			}

			this.CheckConnected();

			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			try
			{
				this.DoSend(data, 0, data.Length);
			}
			catch (SocketException e)
			{
				this.DeallocateAbend(
					"Network communication failure upon sending data.", e
				);
			}

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				int length = (data == null ? 0 : data.Length);
				p_log.DoLog(LogLevel.Debug, "Bridge.Send", "End. ({0} {1})",
					length, (length > 1 ? "bytes" : "byte"));
			}
		}
		#endregion

		#region Implementation : Receive

		/// <summary>
		/// Non-blocking peek for an empty turnaround header. With fewer than 20 bytes buffered, it
		/// reads all available bytes, but only if that completes a header. Example: 8 buffered and
		/// 30 available reads all 30. Returns true and consumes the header only for
		/// IsNoDataTurnaround; any other header stays buffered.
		/// </summary>
		private bool CheckTurnaround()
		{
			if (p_receiveBuffer.RemainingRead < 20)
			{
				int toRead = 20 - p_receiveBuffer.RemainingRead;

				if (toRead <= p_socket.Available)
				{
					toRead = p_socket.Available;
					p_receiveBuffer.Receive(p_socket, toRead);
				}
			}

			if (p_receiveBuffer.RemainingRead >= 20)
			{
				ZenraVex.Packet.DataHeader header =
					(ZenraVex.Packet.DataHeader)DataHelper.BytesToStructure(p_receiveBuffer.Data,
						p_receiveBuffer.ReadIndex, typeof(ZenraVex.Packet.DataHeader));

				if (header.IsNoDataTurnaround)
				{
					p_receiveBuffer.HaveRead(20);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Reads one unit: a 20-byte header, then compressedLen (or dataLen when zero) payload
		/// bytes, which are decrypted and then decompressed, the reverse of SendData. An empty
		/// turnaround header switches to Send and returns RequestToSend with no data.
		/// ReceiveImmediate mode never waits and returns NoDataReceived when a unit is incomplete,
		/// leaving partial bytes buffered.
		/// </summary>
		private ReceiveResult DoReceive()
		{
			if ( p_receiveBuffer.RemainingRead < 20 )
			{
                // In immediate mode this returns early only when buffered plus available bytes
                // cannot form a header.
                int toReceive = 0;
				if ( p_receiveType == ZenraVex.ReceiveType.ReceiveImmediate )
				{
					// Don't block.
                    
                    if (p_receiveBuffer.RemainingRead + p_socket.Available < 20)
                    {
                        return new ReceiveResult(null, ZenraVex.DataReceived.NoDataReceived);
                    }
                    else
                    {
                        toReceive = p_socket.Available;
                    }
				}
				else
				{
                    // Blocking mode reads exactly the bytes the header still lacks.
                    toReceive = 20 - p_receiveBuffer.RemainingRead;
				}

				p_receiveBuffer.Receive(p_socket, toReceive);
			}

			// The header is decoded without being consumed, so an incomplete payload leaves it to
			// be parsed again on the next call.
			ZenraVex.Packet.DataHeader header = (ZenraVex.Packet.DataHeader)
				DataHelper.BytesToStructure(p_receiveBuffer.Data, p_receiveBuffer.ReadIndex,
					typeof(ZenraVex.Packet.DataHeader));

			if (header.IsNoDataTurnaround)
			{
				p_receiveBuffer.HaveRead( 20 );
				this.ConversationState = ZenraVex.ConversationState.Send;

                return new ReceiveResult(null, ZenraVex.DataReceived.NoDataReceived, ZenraVex.StatusReceived.RequestToSend);
			}

			if (!header.IsValid)
			{
                throw new ZenraVex.CorruptedCommunicationException();
			}

			// Example: dataLen 3000 and compressedLen 1100 means 1100 bytes are read, and
			// decryption plus decompression yield 3000.
			int dataLen = (header.compressedLen == 0 ? header.dataLen : header.compressedLen);

			if ( p_receiveBuffer.RemainingRead < (20 + dataLen ))
			{
				int toReceive = (p_receiveType == ZenraVex.ReceiveType.ReceiveImmediate ?
					p_socket.Available :
					(20 + dataLen - p_receiveBuffer.RemainingRead));

				p_receiveBuffer.Receive( p_socket, toReceive );
			}

			if (p_receiveType == ZenraVex.ReceiveType.ReceiveImmediate &&
				p_receiveBuffer.RemainingRead < (20 + dataLen))
			{
				//	Data not yet arrived; return now without data or status.
				//	Everything is not read from socket.
				//
                return new ReceiveResult( null , ZenraVex.DataReceived.NoDataReceived );
			}

			// The header and payload are consumed only once the whole unit is present.
			p_receiveBuffer.HaveRead( 20 );
			byte[] data = p_receiveBuffer.Read(dataLen);

			if ((p_connectedCryptoOptions & ZenraVex.CryptoOptions.Encryption) != 0)
			{
				if (p_cryptographer == null)
				{
					throw new ZenraVex.ProductSpecificErrorException(
						"Cryptographer is missing."
					);
				}

				p_cryptographer.UpdateCipher();

				data = p_cryptographer.Decrypt(data);
			}

			if ((p_connectedCryptoOptions & ZenraVex.CryptoOptions.Compression) != 0)
			{
				data = SimpleCompressor.Decompress(data, header.dataLen);
			}

            // The peer hands over the turn either with a flagged data header or with an empty
            // turnaround header after the data. CheckTurnaround looks for the second without
            // blocking.
            ZenraVex.StatusReceived status = (header.IsTurnaround ? ZenraVex.StatusReceived.RequestToSend : ZenraVex.StatusReceived.None);

			if (status == ZenraVex.StatusReceived.None && CheckTurnaround())
			{
				status = ZenraVex.StatusReceived.RequestToSend;
			}

			if (status == ZenraVex.StatusReceived.RequestToSend)
			{
                ConversationState = ZenraVex.ConversationState.Send;
			}

			return new ReceiveResult(data, ZenraVex.DataReceived.CompleteDataReceived, status);
		}
		#endregion

		#region Receive

		/// <summary>
		/// Entering Receive first flushes queued send data with the last chunk flagged. A
		/// SocketException releases the socket and becomes DeallocatedAbendException, while other
		/// exceptions propagate. The result may hold no data, after an immediate-mode miss or a
		/// bare turnaround.
		/// </summary>
		public ReceiveResult Receive()
		{
			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.Receive", "Begin.");
			}

			ReceiveResult result = null;
			this.CheckConnected();

			try
			{
				this.ConversationState = ZenraVex.ConversationState.Receive;
				result = DoReceive();
			}
			catch (SocketException e)
			{
				this.DeallocateAbend(
					"Network communication failure upon receiving data.", e
				);
			}

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
                string dataHexString = (result.Data != null ? "\nReceive Data:\n" : "");
                string dataString = (result.Data != null ? p_hexDumper.GetHexDump(result.Data) : "");
				p_log.DoLog(LogLevel.Debug, "Bridge.Receive", "End.\n{0}{1}{2}", result, dataHexString, dataString);
			}

			return result;
		}
		#endregion

		#region TurnaroundRetries/Delay properties

		/// <summary>
		/// Unlike the connection settings, these two can change while connected and apply from the
		/// next WaitForTurnaround.
		/// </summary>
		public int TurnaroundRetries
		{
			get
			{
				return p_turnaroundRetries;
			}
			set
			{
				p_turnaroundRetries = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.TurnaroundRetries", "TurnaroundRetries = {0}", p_turnaroundRetries);
				}
			}
		}

		public int TurnaroundRetryDelay
		{
			get
			{
				return p_turnaroundRetryDelay;
			}
			set
			{
				p_turnaroundRetryDelay = value;

				if (p_log != null && p_log.IsLogging(LogLevel.Debug))
				{
					p_log.DoLog(LogLevel.Debug, "Bridge.TurnaroundRetryDelay", "TurnaroundRetryDelay = {0}", p_turnaroundRetryDelay);
				}
			}
		}

		#endregion

		#region WaitForTurnaround

		/// <summary>
		/// Runs when Send is called in Receive state and makes p_turnaroundRetries + 1 attempts.
		/// Each attempt peeks for an empty turnaround, then examines any buffered header. It sleeps
		/// between attempts but not after the last. Example: 10 retries at 1000 ms gives 11 checks
		/// over about 10 seconds.
		/// </summary>
		private bool WaitForTurnaround()
		{
			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.WaitForTurnaround", "Begin.");
			}

			bool foundTurnaround = false;

			for (int i = 0; (i < p_turnaroundRetries + 1); i++)
			{
				if (CheckTurnaround())
				{
					foundTurnaround = true;
					break;
				}

				// A buffered header with IsTurnaround is consumed and ends the wait. Any other
				// buffered header throws, so unread data blocks the move to Send.
				while (p_receiveBuffer.RemainingRead >= 20)
				{
					ZenraVex.Packet.DataHeader header =
						(ZenraVex.Packet.DataHeader)DataHelper.BytesToStructure(p_receiveBuffer.Data,
							p_receiveBuffer.ReadIndex, typeof(ZenraVex.Packet.DataHeader));

					if (header.IsTurnaround)
					{
						p_receiveBuffer.HaveRead(20);
						foundTurnaround = true;
						break;
					}
					else
					{
						throw new ZenraVex.CorruptedCommunicationException();
					}
				}

				if (foundTurnaround)
				{
					break;
				}

				if (i < p_turnaroundRetries)
				{
					if (p_log != null && p_log.IsLogging(LogLevel.Debug))
					{
						p_log.DoLog(LogLevel.Debug,
							"Bridge.WaitForTurnaround",
							"Retry {0} of {1}. Wait for {2} ms.",
							i + 1, p_turnaroundRetries,
							p_turnaroundRetryDelay);
					}

					Thread.Sleep(p_turnaroundRetryDelay);
				}
			}

			if (p_log != null && p_log.IsLogging(LogLevel.Debug))
			{
				p_log.DoLog(LogLevel.Debug, "Bridge.WaitForTurnaround", "End. (haveTurnaround={0})", foundTurnaround);
			}

			return foundTurnaround;
		}

		#endregion

		#region ProtocolVersion/HostType/HostVersion/HostCodePage
		/// <summary>
		/// These return the values stored from the final logon acknowledgement and throw
		/// NotConnectedException when disconnected.
		/// </summary>
		public int ProtocolVersion
		{
			get
			{
				this.CheckConnected();
				return p_connectedVersion;
			}
		}

		public ZenraVex.HostTypes HostType
		{
			get
			{
				this.CheckConnected();
				return p_connectedHostType;
			}
		}

		public int HostVersion
		{
			get
			{
				this.CheckConnected();
				return (int)p_connectedHostVersion;
			}
		}

		public int HostCodePage
		{
			get
			{
				this.CheckConnected();
				return (int)p_connectedCodePage;
			}
		}

		#endregion
	}
}
