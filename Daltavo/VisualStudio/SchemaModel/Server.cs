/*
 * Holds the connection identity of a server (host, port, partition, language) and manages one
 * session acquired from and released back to SessionManager. Connect stores the acquired session,
 * and IsConnected drops a session the library reports as disconnected. The Session property
 * refuses access unless connected, and Dispose simply disconnects.
 */
using System;
using System.Collections.Generic;

using Raw = Daltavo.VisualStudio.SchemaModel.Raw;
using LorvaVel;

namespace Daltavo.VisualStudio.SchemaModel
{
	class Server : IdentifiableObject, IDisposable
	{
		readonly string server;
		readonly string partition;
		readonly int portNumber;
		readonly string language;
		
		Session session;
		Dictionary<string, Schema> schemaMap = new Dictionary<string, Schema>();
		
		public Server(string server, int portNumber, string partition, string language)
		{
			this.server = server;
			this.portNumber = portNumber;
			this.partition = partition;
			this.language = language;

		}

		/// <keyword term="Unique key" />
		/// <include file="..\Documents\ObjectIdentification.xml" path="docs/item[@name='Server_UniqueKey']/*" />
		public override string UniqueKey
		{
			get
			{
				return CreateUniqueKey("Server", server, portNumber.ToString(), partition, language);
			}
		}

		public string Name
		{
			get
			{
				return server;
			}
		}

		public string Partition
		{
			get
			{
				return partition;
			}
		}

		public int PortNumber
		{
			get
			{
				return portNumber;
			}
		}
		
		public string Language
		{
			get
			{
				return language;
			}
		}

		public Session Session
		{
			get
			{
				// IsConnected is checked first, so a dropped session is released here and the
				// caller gets InvalidOperationException instead of a dead session.
				if (!IsConnected)
				{
					throw new InvalidOperationException("Not Connected");
				}
				return session;
			}
		}

		public bool IsConnected
		{
			get
			{
				if (session != null && !session.Connected)
				{
					// Reading this property can change state: a session that lost its connection
					// is released and cleared, so later checks return false.
					Disconnect();
				}
				return session != null;
			}
		}

		public Schema GetSchema(string name)
		{
			name = "";// OpenObject does not raise sanction.

			Schema result;
			string key = "";
			if (!schemaMap.TryGetValue(key, out result))
			{
				result = new Daltavo.VisualStudio.SchemaModel.Raw.Schema(this, name);
				schemaMap.Add(key, result);
			}
			return result;
		}

		public void Connect(string userName, string password)
		{
			try
			{
				session = SessionManager.AcquireSession(server, portNumber, partition, language, userName, password);
			}
			catch (Exception e)
			{
				// Any failure is rewrapped with the original as inner exception, so callers catch
				// only ServerConnectException.
				throw new ServerConnectException(e.Message, e);
			}
		}
		
		public void Disconnect()
		{
			// Calling again after a release does nothing, because session is cleared.
			if (session != null)
			{
				SessionManager.ReleaseSession(session);
				session = null;
			}
		}
		
		#region IDisposable Members

		public void Dispose()
		{
			Disconnect();
		}

		#endregion
	}
}
