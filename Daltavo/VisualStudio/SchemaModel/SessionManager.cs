/*
 * Shares one LorvaVel session among callers for each combination of server, port, partition,
 * language and user, and counts how many callers hold it. AcquireSession builds a normalized key,
 * creates and configures a session on first use, connects when the count is zero, and increments
 * the count. ReleaseSession finds the entry by the session's name, decrements the count, and
 * disconnects when it reaches zero. Access to the connection table is serialized by locking it,
 * and one LorvaVel session manager is created per process for the current culture's language.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Daltavo.VisualStudio.SchemaModel
{
    internal static class SessionManager
    {
        private static readonly LorvaVel.SessionManager sessionManager;
        private static readonly Dictionary<string, Connection> connectionList;

        static SessionManager()
        {
            connectionList = new Dictionary<string, Connection>();

            // The language comes from whichever thread first touches this class, as an upper-cased
            // three-letter ISO code such as ENG.
            string language = Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName.ToUpper();
            sessionManager = LorvaVel.SessionManager.GetInstance(language);
        }

        private static string GetKey(
            string server,
            int    portNumber,
            string partition,
            string language,
            string userName)
        {
            // For example, server ' host ', port 80, partition 'p1', language 'en' and user 'bob'
            // give HOST_80_P1_EN_BOB. Callers that differ only in case or spacing therefore share
            // a connection. The password is not part of the key, and none of the string parts may
            // be null.
            var parts = new [] { server, portNumber.ToString(), partition, language, userName };
            for (int i = 0; i < parts.Length; i++)
                parts[i] = parts[i].Trim().ToUpperInvariant();
            
            return string.Join("_", parts);
        }
        
        public static LorvaVel.Session AcquireSession(
            string server,
            int    portNumber,
            string partition,
            string language,
            string userName,
            string password)
        {
            lock (connectionList)
            {
                string key = GetKey(
                    server,
                    portNumber,
                    partition,
                    language,
                    userName);

                language = language.Trim().ToUpperInvariant();
                
                Connection connection;
                if (!connectionList.TryGetValue(key, out connection))
                {
                    LorvaVel.Session session;
                    lock (sessionManager)
                    {
                        // ReleaseSession looks the entry up by session.Name, so it finds this
                        // connection only if that name equals the key passed here.
                        session = sessionManager.Session(key);
                    }

                    session.ComputerName = server;
                    session.PortNumber   = portNumber;
                    session.Partition    = partition;
                    session.LanguageCode = language;
					// The encoding follows the codepage Schema chooses for the normalized
					// language, and the DBCS flag is true when that encoding is not single-byte.
					session.LanguageEncoding = Encoding.GetEncoding(Schema.GetDefaultCodepage(language));

                    session.LanguageIsDBCS = !session.LanguageEncoding.IsSingleByte;

                    // Setting this variable to 1, on, enabled or yes, in any case and with
                    // surrounding spaces ignored, adds extra run arguments to the session. The
                    // variable is read only when a session is first created.
                    string traceSetting = Environment.GetEnvironmentVariable("LOPENNET_REPEXP_TRACE");
                    if (traceSetting != null)
                    {
                        traceSetting = traceSetting.Trim().ToLower();
                    }

                    if (traceSetting == "1" ||
                        traceSetting == "on" ||
                        traceSetting == "enabled" ||
                        traceSetting == "yes")
                    {
                        session.XRunExceptionalArguments = "ITRO=Y ITRL=9 ITRC=ALL ITRM=999999999";
                    }

                    connection = new Connection(session);
                    connectionList.Add(key, connection);
                }
                
                // Only the first holder connects, so the credentials of later callers sharing the
                // key are not used while the count is above zero.
                if (connection.ReferenceCount == 0)
                {
                    connection.Connect(userName, password);
                }
                
                connection.ReferenceCount++;

                return connection.Session;
            }
        }
        
        public static void ReleaseSession(LorvaVel.Session session)
        {
            lock (connectionList)
            {
                string key = session.Name;

                Connection connection;
                // A session whose name is not in the table is left untouched.
                if (connectionList.TryGetValue(key, out connection))
                {
                    connection.ReferenceCount--;

                    if (connection.ReferenceCount == 0)
                    {
                        // If disconnecting throws, the session is removed from both the manager
                        // and the table, so a later AcquireSession creates a fresh one.
                        try
                        {
                            connection.Disconnect();
                        }
                        catch
                        {
                            // Ignore any MSS errors
                            sessionManager.Remove(session);
                            connectionList.Remove(key);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs a session with its number of current holders. SessionManager changes the count under
    /// its table lock, and Connection does no locking of its own.
    /// </summary>
    internal class Connection
    {
        private int referenceCount;
        private readonly LorvaVel.Session session;

        public int ReferenceCount
        {
            get { return referenceCount; }
            set { referenceCount = value; }
        }

        public LorvaVel.Session Session
        {
            get { return session; }
        }

        public Connection(LorvaVel.Session session)
        {
            this.session = session;
        }

        public void Connect(
            string userName,
            string password)
        {
            session.Connect(false, userName, password);
        }

        public void Disconnect()
        {
            session.Disconnect();
        }
    }
}
