using System.Collections.Generic;
using System.Threading;
using LorvaVel;
using LorvaVel.EntityModel;

namespace Daltavo.Connection
{
    /// <summary>
    /// Shares one runtime session among the contexts whose connection settings give the same key
    /// (ContextConnectionSettings.ToString()), counting references as the designer's session
    /// manager does: the session connects on the first Acquire and disconnects on the last Release.
    /// </summary>
    internal class ConnectionPool
    {
        static readonly ConnectionPool current = new ConnectionPool();

        public static ConnectionPool Current
        {
            get { return current; }
        }

        class Entry
        {
            public SessionHandle Handle;
            public int ReferenceCount;
        }

        readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        /// <summary>
        /// If Connect throws, the count is not raised and the entry stays for the next attempt.
        /// </summary>
        public SessionHandle Acquire(Context context, string password)
        {
            ContextConnectionSettings settings = context.Properties;
            string key = settings.ToString();
            lock (entries)
            {
                Entry entry;
                if (!entries.TryGetValue(key, out entry))
                {
                    entry = new Entry();
                    entry.Handle = new SessionHandle(SessionManager.GetInstance(DisplayLanguage).Session(key));
                    entries.Add(key, entry);
                }
                if (entry.ReferenceCount == 0)
                {
                    Session session = entry.Handle;
                    settings.Apply(session);
                    session.Connect(settings.UseKerberos, settings.UserName, password);
                }
                entry.ReferenceCount++;
                return entry.Handle;
            }
        }

        /// <summary>
        /// An unconnected session with the context's settings, for work that needs no server such
        /// as formatting and parsing values. It is not counted, so Release ignores it.
        /// </summary>
        public SessionHandle AcquireTemporary(Context context)
        {
            ContextConnectionSettings settings = context.Properties;
            Session session = SessionManager.GetInstance(DisplayLanguage).Session(settings.ToString() + "$temporary");
            settings.Apply(session);
            return new SessionHandle(session);
        }

        public void Release(SessionHandle handle)
        {
            lock (entries)
            {
                foreach (KeyValuePair<string, Entry> pair in entries)
                {
                    Entry entry = pair.Value;
                    if (entry.Handle != handle)
                        continue;

                    entry.ReferenceCount--;
                    if (entry.ReferenceCount == 0)
                    {
                        Session session = handle;
                        try
                        {
                            session.Disconnect();
                        }
                        catch
                        {
                            // A session that fails to disconnect is dropped from the pool.
                            SessionManager.GetInstance(DisplayLanguage).Remove(session);
                            entries.Remove(pair.Key);
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// The runtime's messages follow the language of the thread that first uses the pool.
        /// </summary>
        static string DisplayLanguage
        {
            get { return Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName.ToUpper(); }
        }
    }
}
