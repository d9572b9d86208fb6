using System.Collections.Generic;
using System.Reflection;
using System;

namespace LorvaVel
{
  internal class Function
  {
    #region Constants

    /// <summary>
    /// The values ReturnCode takes for success and failure.
    /// </summary>
    public const string ReturnCodeOkay = "OK";
    public const string ReturnCodeError = "ER";

    #endregion  

    #region Private / internal variables

    private List<StatusMessage> m_Messages;
    private string m_Name;
    private string m_Identifier;
    private bool m_NameResolved;
    private string m_ServerFunctionName;
    private Dictionary<string, Field> m_Fields;
    private Field[] m_ExchangeListOut;
    private Field[] m_ExchangeListIn;
    private Dictionary<string, WorkingList> m_WorkingLists;
    private string m_ReturnCode;
    private Session m_OwnerSession;

    private MultilingualString m_Strings;
    private Logger m_Log;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor (internal use only)
    /// </summary>
    /// <param name="name">Function name</param>
    /// <param name="session">The session with which this functions is associated</param>
    /// <param name="strings">String table</param>
    /// <param name="log">Logger</param>
    internal Function(string name, Session session, MultilingualString strings, Logger log)
    {
      m_Name = name;
      m_Identifier = "";
      m_NameResolved = false;
      m_ServerFunctionName = name;
      m_Fields = new Dictionary<string, Field>();
      m_ExchangeListOut = null;
      m_ExchangeListIn = null;
      m_WorkingLists = new Dictionary<string, WorkingList>();
      m_ReturnCode = "";
      m_OwnerSession = session;
      m_Messages = new List<StatusMessage>();

      m_Strings = strings;
      m_Log = log;
    }

    /// <summary>
    /// Constructor - Internal only
    /// </summary>
    /// <param name="name">The name of the function</param>
    /// <param name="identifier">The function identifier/definition</param>
    /// <param name="session">The session with which this functions is associated</param>
    /// <param name="strings">String table</param>
    /// <param name="log">Logger</param>
    internal Function(string name, string identifier, Session session, MultilingualString strings, Logger log)
    {
      m_Name = name;
      m_Identifier = identifier;
      m_NameResolved = true;
      m_ServerFunctionName = name;
      m_Fields = new Dictionary<string, Field>();
      m_ExchangeListOut = null;
      m_ExchangeListIn = null;
      m_WorkingLists = new Dictionary<string, WorkingList>();
      m_ReturnCode = "";
      m_OwnerSession = session;
      m_Messages = new List<StatusMessage>();

      m_Strings = strings;
      m_Log = log;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Returns the return code of a call to the server function
    /// </summary>
    public string ReturnCode
    {
      get
      {
        return m_ReturnCode;
      }
    }


    /// <summary>
    /// The name of a server-supported function to call. Setting this
    /// property marks the name as resolved and uses it as the function
    /// identifier.
    /// </summary>
    public string ServerFunctionName
    {
      get
      {
        return m_ServerFunctionName;
      }
      set
      {
        // Setting this skips server-side name resolution. The value is used as is, both as the
        // name and as the identifier passed to the server.
        m_ServerFunctionName = value;
        m_Identifier = value;
        m_NameResolved = true;
      }
    }

    /// <summary>
    /// Returns the list of status messages generated while calling
    /// the function.
    /// </summary>
    public List<StatusMessage> Messages
    {
      get
      {
        return m_Messages;
      }
    }

    #endregion

    #region Functions


    /// <summary>
    /// Removes a function's cyclical dependency with its session. Should only be called 
    /// when the function is supposed to be destroyed.
    /// </summary>
    internal void RemoveCyclicDependency()
    {
      // This ensures cyclical references are removed so that the
      // function object can be destroyed and garbage collected.
      m_OwnerSession = null;
    }

    /// <summary>
    /// Removes field references from the function field collection.
    /// </summary>
    /// <param name="names">The names of the fields to be removed</param>
    internal void RemoveFieldReference(List<string> names)
    {
      foreach (string name in names)
      {
        // Names are removed exactly as given, while the cache keys are upper-cased, so a name must
        // already be upper case to be removed. Missing names are ignored.
        m_Fields.Remove(name);

      }
    }

    /// <summary>
    /// Returns a string static field object with the specified name.
    /// </summary>
    /// <param name="name">The name of the static string field</param>
    /// <returns>A static string field object</returns>
    public StringField StringField(string name)
    {
      Field field = null;
      // Fields are cached under the upper-cased name, so lookups ignore case. The name passed to
      // the session keeps its original case.
      string upperName = name.ToUpper();

      // The first request for a name creates the field from the session's definition and caches
      // it. Later requests reuse the cached field, whatever typed method asked for it.
      if (!m_Fields.TryGetValue(upperName, out field))
      {
        FieldDefinition def = m_OwnerSession.FieldDefinition(name);
        field = new StringField(def);
        m_Fields.Add(upperName, field);
      }
      // Return a clone of field
      return (StringField)field.Clone();
    }

    /// <summary>
    /// Returns an integer static field object with the specified name.
    /// </summary>
    /// <param name="name">The name of the static integer field</param>
    /// <returns>A static integer field object</returns>
    public IntegerField IntegerField(string name)
    {
      Field field = null;
      string upperName = name.ToUpper();

      if (!m_Fields.TryGetValue(upperName, out field))
      {
        FieldDefinition def = m_OwnerSession.FieldDefinition(name);
        field = new IntegerField(def);
        m_Fields.Add(upperName, field);
      }
      // Return a clone of field
      return (IntegerField)field.Clone();
    }

    /// <summary>
    /// Returns a double static field object with the specified name.
    /// </summary>
    /// <param name="name">The name of the static double field</param>
    /// <returns>A static double field object</returns>
    public DoubleField DoubleField(string name)
    {
      Field field = null;
      string upperName = name.ToUpper();

      if (!m_Fields.TryGetValue(upperName, out field))
      {
        FieldDefinition def = m_OwnerSession.FieldDefinition(name);
        field = new DoubleField(def);
        m_Fields.Add(upperName, field);
      }
      // Return a clone of field
      return (DoubleField)field.Clone();
    }


    /// <summary>
    /// Returns a decimal static field object with the specified name.
    /// </summary>
    /// <param name="name">The name of the static decimal field</param>
    /// <returns>A static decimal field object</returns>
    public DecimalField DecimalField(string name)
    {
      Field field = null;
      string upperName = name.ToUpper();

      if (!m_Fields.TryGetValue(upperName, out field))
      {
        FieldDefinition def = m_OwnerSession.FieldDefinition(name);
        field = new DecimalField(def);
        m_Fields.Add(upperName, field);
      }
      // Return a clone of field
      return (DecimalField)field.Clone();
    }

    /// <summary>
    /// Returns a byte static field object with the specified name.
    /// </summary>
    /// <param name="name">The name of the static byte field</param>
    /// <returns>A static byte field object</returns>
    public ByteField ByteField(string name)
    {
      Field field = null;
      string upperName = name.ToUpper();

      if (!m_Fields.TryGetValue(upperName, out field))
      {
        FieldDefinition def = m_OwnerSession.FieldDefinition(name);
        field = new ByteField(def);
        m_Fields.Add(upperName, field);
      }
      // Return a clone of field
      return (ByteField)field.Clone();
    }

    /// <summary>
    /// Returns a boolean field object with the specified name
    /// </summary>
    /// <param name="name">The name of the boolean field</param>
    /// <returns>A boolean field object</returns>
    public BooleanField BooleanField(string name)
    {
      Field field = null;
      string upperName = name.ToUpper();

      if (!m_Fields.TryGetValue(upperName, out field))
      {
        FieldDefinition def = m_OwnerSession.FieldDefinition(name);
        field = new BooleanField(def);
        m_Fields.Add(upperName, field);
      }
      // Return a clone of field
      return (BooleanField)field.Clone();
    }

    /// <summary>
    /// Populates the output static fields collection for a function call
    /// </summary>
    /// <param name="fieldList">A variable length list of fields to be passed</param>
    public void PassFields(params Field[] fieldList)
    {
      if (fieldList == null)
      {
        throw new NullPointerPassedException(m_Strings, MethodInfo.GetCurrentMethod().Name);
      }

      // The array allocated here is replaced straight away by the caller's array, so the function
      // keeps the caller's array itself.
      m_ExchangeListOut = new Field[fieldList.Length]; 
      // Fields are passed in the order given. A later call to PassFields replaces the earlier list
      // instead of adding to it.
      m_ExchangeListOut = fieldList;
    }

    /// <summary>
    /// Populates the input static fields collection for a function call
    /// </summary>
    /// <param name="fieldList">A variable length list of fields to be received</param>
    public void ReceiveFields(params Field[] fieldList)
    {
      if (fieldList == null)
      {
        throw new NullPointerPassedException(m_Strings,  MethodInfo.GetCurrentMethod().Name);
      }

      m_ExchangeListIn = new Field[fieldList.Length];
      // Received values are written back into these same field objects after Call, in this order.
      m_ExchangeListIn = fieldList;
    }
 
    /// <summary>
    /// Returns a working list object with the specified name
    /// </summary>
    /// <param name="name">The name of the working list</param>
    /// <returns>A working list object</returns>
    public WorkingList WorkingList(string name)
    {
      WorkingList wList = null;
      string upperName = name.ToUpper();
      
      if (!m_WorkingLists.TryGetValue(upperName, out wList))
      {
        // This overload never creates a list. An unknown name returns null.
        return null;
      }

      return wList;
    }

    /// <summary>
    /// Returns a working list object with the specified name, capacity and
    /// list of fields for static storage
    /// </summary>
    /// <param name="name">The name of the working list</param>
    /// <param name="maxEntries">Maximum entries to allow in the list</param>
    /// <param name="fields">A list of fields which initally make up the working list</param>
    /// <returns>A working list object</returns>
    public WorkingList WorkingList(string name, int maxEntries, params Field[] fields)
    {
      WorkingList wList = null;
      List<FieldDefinition> defList = new List<FieldDefinition>();
      string upperName = name.ToUpper();

      // A list already stored under this name, compared without regard to case, is returned
      // unchanged. The maxEntries and fields arguments are then ignored.
      if (!m_WorkingLists.TryGetValue(upperName, out wList))
      {
        FieldDefinition[] fDefs = new FieldDefinition[fields.Length];

        int i = 0;
        foreach (Field field in fields)
        {
          fDefs[i++] = field.Definition;
          // Each definition gets its name resolved, and unsynchronized ones are synchronized in a
          // single session call before the list is built.
          field.Definition.ResolveName();
          if (!field.Definition.Synchronized)
          {
            defList.Add(field.Definition);
          }
        }

        if (defList.Count > 0)
        {
          m_OwnerSession.SynchronizeFields(defList);
        }

        // The list keeps the name as passed, while the dictionary key is upper-cased.
        wList = new WorkingList(name, maxEntries, 0, fDefs, m_Strings);

        m_WorkingLists.Add(upperName, wList);
      }
      return wList;
    }

    /// <summary>
    /// Call the server function the function definition represents
    /// </summary>
    public void Call()
    {
      this.Call(false);
    }

    /// <summary>
    /// (Internal) Call the server function the function definition represents
    /// </summary>
    /// <param name="internalCall">True if internal call for updating user info</param>
    internal void Call(bool internalCall)
    {
      // These stay null when no pass or receive list was set, and are passed to the server as
      // null.
      XComField[] inPassList = null;
      object[] inPassValues = null;
      XComField[] outReceiveList = null;
      object[] outReceivedValues = null;
      List<FieldDefinition> pendingSynchronizations = new List<FieldDefinition>();
      string returnCode = "";

      m_Log.Log(LogLevel.Debug, "Call", "Started");

      try
      {

        // Structural check

        if (!m_OwnerSession.Connected)
        {
          throw new NoConnectionException(m_Strings);
        }

        // Get a lock on the session
        lock (m_OwnerSession)
        {


          // Process name resolution
          if (!m_NameResolved)
          {
            m_OwnerSession.ResolveNames(m_ServerFunctionName, out m_ServerFunctionName, out m_Identifier);
            m_NameResolved = true;
          }

          // Setup exchange lists if there are any either way as they are reference objects
          Int32 passEntries;
          int i;

          if (m_ExchangeListOut != null)
          {
            // Count how many entries we have
            passEntries = m_ExchangeListOut.GetLength(0);

            inPassList = new XComField[passEntries];
            inPassValues = new object[passEntries];
            i = 0;

            foreach (Field field in m_ExchangeListOut)
            {
              field.Definition.ResolveName();
              if (!field.Definition.Synchronized)
              {
                pendingSynchronizations.Add(field.Definition);
              }

              inPassList[i] = field.Definition.XComField;
              inPassValues[i] = field.Value;
              i++;
            }
          }

          if (m_ExchangeListIn != null)
          {
            Int32 receiveEntries = m_ExchangeListIn.GetLength(0);

            outReceiveList = new XComField[receiveEntries];
            outReceivedValues = new object[receiveEntries];
            i = 0;

            foreach (Field field in m_ExchangeListIn)
            {
              field.Definition.ResolveName();
              if (!field.Definition.Synchronized)
              {
                pendingSynchronizations.Add(field.Definition);
              }
              outReceiveList[i] = field.Definition.XComField;
              i++;
            }
          }

          // Sending and receive working list data is always done as a shared mapping

          XComWorkingList[] wkLists = new XComWorkingList[m_WorkingLists.Count];

          i = 0;
          foreach (KeyValuePair<string, WorkingList> wList in m_WorkingLists)
          {
            wkLists[i++] = wList.Value.XComWorkingList;
          }

          // Definitions that were not yet synchronized are sent to the server in one batch, only
          // when at least one field in either exchange list needs it.
          if (pendingSynchronizations.Count > 0)
          {
            m_OwnerSession.SynchronizeFields(pendingSynchronizations);

            // Synchronization can change a definition's XComField, so the transport lists built
            // above are refilled after it. Without this the call would send the descriptors read
            // before synchronization.
            if (m_ExchangeListOut != null)
            {
              i = 0;
              foreach (Field field in m_ExchangeListOut)
              {
                inPassList[i] = field.Definition.XComField;
                i++;
              }
            }

            if (m_ExchangeListIn != null)
            {
              i = 0;
              foreach (Field field in m_ExchangeListIn)
              {
                outReceiveList[i] = field.Definition.XComField;
                i++;
              }
            }
          }

          // Before calling clear out message list
          m_Messages.Clear();

          // All names have been resolved, synchronization done
          // Make the call!
          m_OwnerSession.Comms.CallServerFunction(
            m_Identifier,
            inPassList,
            inPassValues,
            outReceiveList,
            outReceivedValues,
            wkLists,
            ref returnCode);

          // The return code is stored only when CallServerFunction returns normally. If it throws,
          // ReturnCode keeps the value from the previous call.
          m_ReturnCode = returnCode;

          // Take note of return values
          if (m_ExchangeListIn != null)
          {
            i = 0;
            foreach (Field field in m_ExchangeListIn)
            {
              // Received values are copied back by position, so the order of m_ExchangeListIn must
              // match the order used to build outReceiveList.
              field.Value = outReceivedValues[i];
              i++;
            }
          }
        }
      }
      finally
      {
        // Pick up any status messages

        if (m_OwnerSession.Connected)
        {
          // Cannot fail because of structural validations
          List<XComMessage> messages = m_OwnerSession.Comms.GetMessages();
          foreach (XComMessage msg in messages)
          {
            StatusMessage lMessage = new StatusMessage(
              msg.MessageId,
              msg.MessageFile,
              msg.Text1stLevel,
              msg.Text2ndLevelLength,
              msg.Text2ndLevel
            );
            m_Messages.Add(lMessage);
          }
        }
      }

      m_Log.Log(LogLevel.Debug, "Call", "Ended");
    }

    #endregion
  }
}
