/*
 * Models one server function call: it hands out typed fields whose definitions are cached per
 * upper-cased name, records the fields to send and receive, keeps named working lists, and
 * performs the call through the owning session. Call needs a connected session. Under a lock on
 * that session it resolves the server name once, gathers definitions and values, synchronizes any
 * unsynchronized definitions in one batch, invokes Comms.CallServerFunction, and copies received
 * values back into the receive fields. Status messages from the comms layer are gathered
 * afterwards, even when the call throws.
 */
using System;
using System.Collections.Generic;

namespace LorvaVel
{
    public class Function
    {
        // Constants
        public const string ReturnCodeOkay = "OK";

        public const string ReturnCodeError = "ER";

        // Message list
        private List<StatusMessage> m_Messages;

        // Attributes
        private String m_Name;

        /// <summary>
        /// Identifier passed to CallServerFunction; empty until names are resolved, or set directly
        /// by the second constructor or the ServerFunctionName setter.
        /// </summary>
        private String m_Identifier;

        /// <summary>
        /// When false, Call asks the session to resolve m_ServerFunctionName into the server name
        /// and identifier before calling.
        /// </summary>
        private Boolean m_NameResolved;

        private String m_ServerFunctionName;

        /// <summary>
        /// Field prototypes keyed by upper-cased field name; the typed accessors create an entry on
        /// first use and return clones of it.
        /// </summary>
        private Dictionary<string, Field> m_Fields;

        /// <summary>
        /// Fields sent to the server; null until PassFields is called, in which case no outgoing
        /// list is built.
        /// </summary>
        private Field[] m_ExchangeListOut;

        /// <summary>
        /// Fields whose values are overwritten from the server's reply; null until ReceiveFields is
        /// called.
        /// </summary>
        private Field[] m_ExchangeListIn;

        /// <summary>
        /// Working lists keyed by upper-cased name; every entry is passed to each server call.
        /// </summary>
        private Dictionary<string, WorkingList> m_WorkingLists;

        private String m_ReturnCode;

        // Reference to session
        private Session m_OwnerSession;

        // Language dependent strings
        private MultilingualString m_Strings;

        // Log
        private Logger m_Log;

        /// <summary>
        /// Creates an unresolved function: the identifier is empty and the first Call resolves the
        /// name through the session.
        /// </summary>
        internal Function(String name, Session session, MultilingualString strings, Logger log)
        {
            // Assign attributes
            m_Name = name;
            m_Identifier = "";
            m_NameResolved = false;
            m_ServerFunctionName = name;

            m_Fields = new Dictionary<string, Field>();

            m_ExchangeListOut = null;
            m_ExchangeListIn = null;
            m_WorkingLists = new Dictionary<string, WorkingList>();

            m_ReturnCode = "";

            // Reference to session
            m_OwnerSession = session;

            // Message list
            m_Messages = new List<StatusMessage>();

            // Language dependent strings
            m_Strings = strings;

            // Log
            m_Log = log;
        }

        /// <summary>
        /// Creates a function whose identifier is already known, so Call skips name resolution.
        /// </summary>
        internal Function(String name, String identifier, Session session, MultilingualString strings, Logger log)
        {
            // Assign attributes
            m_Name = name;
            m_Identifier = identifier;
            m_NameResolved = true;
            m_ServerFunctionName = name;

            m_Fields = new Dictionary<string, Field>();

            m_ExchangeListOut = null;
            m_ExchangeListIn = null;
            m_WorkingLists = new Dictionary<string, WorkingList>();

            m_ReturnCode = "";

            // Reference to session
            m_OwnerSession = session;

            // Message list
            m_Messages = new List<StatusMessage>();

            // Language dependent strings
            m_Strings = strings;

            // Log
            m_Log = log;
        }

        // Return code
        public String ReturnCode
        {
            get { return m_ReturnCode; }
        }

        // Server function name
        public String ServerFunctionName
        {
            get { return m_ServerFunctionName; }
            // Setting a name also makes it the identifier and marks it resolved, so Call sends
            // this value as given without asking the session to resolve it.
            set
            {
                m_ServerFunctionName = value;
                m_Identifier = value;
                m_NameResolved = true;
            }
        }

        // Message list
        public List<StatusMessage> Messages
        {
            get { return m_Messages; }
        }

        // Remove cyclic dependency
        internal void RemoveCyclicDependency()
        {
            m_OwnerSession = null;
        }

        // Remove reference to fields
        internal void RemoveFieldReference(List<String> names)
        {
            foreach (string name in names)
            {
                m_Fields.Remove(name);
            }
        }

        /// <summary>
        /// The definition is fetched from the session with the name as given but cached under its
        /// upper-cased form, so "Name" and "NAME" share one entry; the caller receives f.Clone()
        /// rather than the cached object.
        /// </summary>
        public StringField StringField(String name)
        {
            Field f = null;
            string k = name.ToUpper();
            bool found = m_Fields.TryGetValue(k, out f);
            if (!found)
            {
                FieldDefinition definition = m_OwnerSession.FieldDefinition(name);
                f = new StringField(definition);

                m_Fields.Add(k, f);
            }

            // The cached object's type is fixed by whichever accessor first used the name; a later
            // accessor of another type casts the clone of that object.
            return (StringField)f.Clone();
        }

        /// <summary>
        /// Same lookup and caching as StringField, creating an IntegerField on first use.
        /// </summary>
        public IntegerField IntegerField(String name)
        {
            Field f = null;
            string k = name.ToUpper();
            bool found = m_Fields.TryGetValue(k, out f);
            if (!found)
            {
                FieldDefinition definition = m_OwnerSession.FieldDefinition(name);
                f = new IntegerField(definition);

                m_Fields.Add(k, f);
            }

            return (IntegerField)f.Clone();
        }

        /// <summary>
        /// Same lookup and caching as StringField, creating a DoubleField on first use.
        /// </summary>
        public DoubleField DoubleField(String name)
        {
            Field f = null;
            string k = name.ToUpper();
            bool found = m_Fields.TryGetValue(k, out f);
            if (!found)
            {
                FieldDefinition definition = m_OwnerSession.FieldDefinition(name);
                f = new DoubleField(definition);

                m_Fields.Add(k, f);
            }

            return (DoubleField)f.Clone();
        }

        /// <summary>
        /// Same lookup and caching as StringField, creating a DecimalField on first use.
        /// </summary>
        public DecimalField DecimalField(String name)
        {
            Field f = null;
            string k = name.ToUpper();
            bool found = m_Fields.TryGetValue(k, out f);
            if (!found)
            {
                FieldDefinition definition = m_OwnerSession.FieldDefinition(name);
                f = new DecimalField(definition);

                m_Fields.Add(k, f);
            }

            return (DecimalField)f.Clone();
        }

        /// <summary>
        /// Same lookup and caching as StringField, creating a ByteField on first use.
        /// </summary>
        public ByteField ByteField(String name)
        {
            Field f = null;
            string k = name.ToUpper();
            bool found = m_Fields.TryGetValue(k, out f);
            if (!found)
            {
                FieldDefinition definition = m_OwnerSession.FieldDefinition(name);
                f = new ByteField(definition);

                m_Fields.Add(k, f);
            }

            return (ByteField)f.Clone();
        }

        /// <summary>
        /// Same lookup and caching as StringField, creating a BooleanField on first use.
        /// </summary>
        public BooleanField BooleanField(String name)
        {
            Field f = null;
            string k = name.ToUpper();
            bool found = m_Fields.TryGetValue(k, out f);
            if (!found)
            {
                FieldDefinition definition = m_OwnerSession.FieldDefinition(name);
                f = new BooleanField(definition);

                m_Fields.Add(k, f);
            }

            return (BooleanField)f.Clone();
        }

        public void PassFields(params Field[] fieldList)
        {
            // Only an explicit null reaches this check; calling with no arguments gives an empty
            // array, which is stored and sends an empty outgoing list.
            if (fieldList == null)
            {
                throw new NullPointerPassedException(m_Strings, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            m_ExchangeListOut = new Field[fieldList.Length];

            // Field values are not read here but when Call runs, so values set after PassFields
            // are the ones sent.
            m_ExchangeListOut = fieldList;
        }

        public void ReceiveFields(params Field[] fieldList)
        {
            if (fieldList == null)
            {
                throw new NullPointerPassedException(m_Strings, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            // Call writes received values into these same field objects, so the caller reads
            // results from the instances passed here.
            m_ExchangeListIn = new Field[fieldList.Length];

            m_ExchangeListIn = fieldList;
        }

        /// <summary>
        /// Returns null, not an exception, when no list of that name has been created by the
        /// overload below.
        /// </summary>
        public WorkingList WorkingList(String name)
        {
            WorkingList workingList = null;
            string k = name.ToUpper();
            bool found = m_WorkingLists.TryGetValue(k, out workingList);
            if (!found)
            {
                return null;
            }
            return workingList;
        }

        /// <summary>
        /// Returns the existing list unchanged when the name is already known, ignoring maxEntries
        /// and fields; otherwise it resolves each field's definition, synchronizes the
        /// unsynchronized ones in one session call, then builds and caches the list.
        /// </summary>
        public WorkingList WorkingList(String name, int maxEntries, params Field[] fields)
        {
            WorkingList workingList = null;
            List<FieldDefinition> unsynchronizedFields = new List<FieldDefinition>();
            string k = name.ToUpper();
            bool found = m_WorkingLists.TryGetValue(k, out workingList);
            if (!found)
            {
                FieldDefinition[] fieldDefinitions = new FieldDefinition[fields.Length];
                int i = 0;
                foreach (Field f in fields)
                {
                    fieldDefinitions[i++] = f.Definition;
                    f.Definition.ResolveName();
                    if (!f.Definition.Synchronized)
                    {
                        unsynchronizedFields.Add(f.Definition);
                    }
                }

                // The definitions are synchronized before the working list is built from them.
                if (unsynchronizedFields.Count > 0)
                {
                    m_OwnerSession.SynchronizeFields(unsynchronizedFields);
                }

                workingList = new WorkingList(name, maxEntries, 0, fieldDefinitions, m_Strings);

                m_WorkingLists.Add(k, workingList);
            }

            return workingList;
        }

        public void Call()
        {
            Call(false);
        }

        /// <summary>
        /// The closing Debug "Ended" entry is written only when the call completes, since it
        /// follows the try/finally.
        /// </summary>
        internal void Call(bool internalCall)
        {
            XComField[] exchangeListOutDefinitions = null;
            object[] exchangeListOutValues = null;
            XComField[] exchangeListInDefinitions = null;
            object[] exchangeListInValues = null;
            List<FieldDefinition> unsynchronizedFields = new List<FieldDefinition>();
            String functionReturnCode = "";

            m_Log.Log(LogLevel.Debug, "Call", "Started");

            try
            {
                // Checked before taking the lock; a NoConnectionException still runs the finally
                // block, which then finds the session disconnected and adds no messages.
                if (!m_OwnerSession.Connected)
                {
                    throw new NoConnectionException(m_Strings);
                }
                // Locking the session serializes Call for functions that share it, covering name
                // resolution, synchronization and the exchange with the comms layer.
                lock (m_OwnerSession)
                {
                    // Resolution happens once per function; ResolveNames overwrites both the
                    // server function name and the identifier.
                    if (!m_NameResolved)
                    {
                        // Resolve names
                        m_OwnerSession.ResolveNames(m_ServerFunctionName, out m_ServerFunctionName, out m_Identifier);
                        m_NameResolved = true;
                    }

                    int i;
                    int j;
                    if (m_ExchangeListOut != null)
                    {
                        // Outgoing definitions and values are captured in list order, and values
                        // are read now, so they are the fields' values at call time.
                        i = m_ExchangeListOut.GetLength(0);
                        exchangeListOutDefinitions = new XComField[i];
                        exchangeListOutValues = new object[i];

                        j = 0;
                        foreach (Field f in m_ExchangeListOut)
                        {
                            f.Definition.ResolveName();
                            if (!f.Definition.Synchronized)
                            {
                                unsynchronizedFields.Add(f.Definition);
                            }
                            exchangeListOutDefinitions[j] = f.Definition.XComField;
                            exchangeListOutValues[j] = f.Value;
                            j++;
                        }
                    }

                    // For incoming fields only definitions are gathered; the values array holds
                    // nulls until CallServerFunction fills it.
                    if (m_ExchangeListIn != null)
                    {
                        int length = m_ExchangeListIn.GetLength(0);
                        exchangeListInDefinitions = new XComField[length];
                        exchangeListInValues = new object[length];

                        j = 0;
                        foreach (Field f in m_ExchangeListIn)
                        {
                            f.Definition.ResolveName();
                            if (!f.Definition.Synchronized)
                            {
                                unsynchronizedFields.Add(f.Definition);
                            }
                            exchangeListInDefinitions[j] = f.Definition.XComField;
                            j++;
                        }
                    }

                    {
                        // Every cached working list is passed along, in the dictionary's
                        // enumeration order.
                        XComWorkingList[] inactiveWorkingLists = new XComWorkingList[m_WorkingLists.Count];
                        j = 0;
                        foreach (KeyValuePair<string, WorkingList> pair in m_WorkingLists)
                        {
                            inactiveWorkingLists[j++] = pair.Value.XComWorkingList;
                        }

                        // Synchronize all fields
                        if (unsynchronizedFields.Count > 0)
                        {
                            // One batch call covers fields from both lists; a field present in
                            // both lists appears twice in the batch.
                            m_OwnerSession.SynchronizeFields(unsynchronizedFields);

                            // The definition arrays were filled before synchronizing, so they are
                            // refilled from each definition's XComField afterwards; the captured
                            // values are left as they were.
                            if (m_ExchangeListOut != null)
                            {
                                j = 0;
                                foreach (Field f in m_ExchangeListOut)
                                {
                                    exchangeListOutDefinitions[j] = f.Definition.XComField;
                                    j++;
                                }
                            }

                            if (m_ExchangeListIn != null)
                            {
                                j = 0;
                                foreach (Field f in m_ExchangeListIn)
                                {
                                    exchangeListInDefinitions[j] = f.Definition.XComField;
                                    j++;
                                }
                            }
                        }

                        // Reset last status message list
                        m_Messages.Clear();

                        // Call function

                        m_OwnerSession.Comms.CallServerFunction(m_Identifier, exchangeListOutDefinitions, exchangeListOutValues, exchangeListInDefinitions, exchangeListInValues, inactiveWorkingLists, ref functionReturnCode);

                        // The return code changes only when CallServerFunction returns; if it
                        // throws, the previous code stays.
                        m_ReturnCode = functionReturnCode;

                        // Get returned values
                        if (m_ExchangeListIn != null)
                        {
                            // Received values are copied back by position, so each value's index
                            // must match the field's place in the receive list.
                            j = 0;
                            foreach (Field f in m_ExchangeListIn)
                            {
                                f.Value = exchangeListInValues[j];
                                j++;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even when the call throws, so messages held by the comms layer are still
                // gathered; the list is cleared only just before the server call, so an exception
                // raised earlier leaves the previous call's messages with these appended.
                if (m_OwnerSession.Connected)
                {
                    List<XComMessage> messages = m_OwnerSession.Comms.GetMessages();
                    foreach (XComMessage message in messages)
                    {
                        // Each XComMessage is copied into a StatusMessage carrying its id, message
                        // file and both levels of text.
                        StatusMessage status = new StatusMessage(message.MessageId, message.MessageFile, message.Text1stLevel, message.Text2ndLevelLength, message.Text2ndLevel);
                        m_Messages.Add(status);
                    }
                }
            }

            m_Log.Log(LogLevel.Debug, "Call", "Ended");
        }
    }
}
