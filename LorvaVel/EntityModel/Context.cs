/*
 * Base class for a generated data context. It holds connection settings, option flags and a
 * tracker of DataObject rows keyed by TrackingIdentity, and sends tracked changes to the server
 * through a pooled Session. A root context owns RootContextData (settings, session, transaction
 * flag and system-variable cache); a child reads all of that from the context it was built from.
 * Rows enter through Attach, GetRow or deserialization. SubmitChanges transfers foreign keys,
 * orders auto-deletes child-first, locks rows and checks for conflicts, writes rows in repeated
 * passes until none is left modified, and then commits or rolls back and unlocks.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using LorvaVel;
using LorvaVel.EntityModel;
using Daltavo.Connection;
using System.Reflection;
using System.Data;
using Daltavo;

namespace LorvaVel.EntityModel
{
  /// <summary>
  /// ContextOptions is implemented explicitly, so the option flags can only be reached through the
  /// interface, which Options returns as this. The abstract members are supplied by a generated
  /// subclass, and several of them are called from this class's constructor.
  /// </summary>
  public abstract class Context : IDisposable, ContextOptions
  {
	/// <summary>
	/// Looked up by name in SynchronizeFields, where a null result marks the name as not found.
	/// </summary>
	protected abstract Field GetField(string name);
	
	/// <summary>
	/// Called only when a root context is built, before a default language number may be written
	/// into the returned settings.
	/// </summary>
	protected abstract ContextConnectionSettings CreateConnectionSettings();

    /// <summary>
    /// Source for GetTableByName and GetAllTables; GetAllTables casts every element to ITable.
    /// </summary>
    protected internal abstract View[] GetAllViews();

    /// <summary>
    /// This method has been intentionsally marked 'internal' to ensure it is 
    /// available only through a mechanism which will combine a context class 
    /// created through context class designer
    /// </summary>
    /// <returns></returns>
    internal ContextConnectionSettings Properties
    {
      get
      {
        // For a child context RootData resolves to the root's data, so this returns the root's
        // settings object. The Connect overloads write into it only after confirming that this
        // context is a root.
        return RootData.Properties;
      }
    }

    /// <summary>
    /// Gets a value that identifies different type of service functions
    /// </summary>
    public DaltavoServices Services
    {
      get
      {
        return RootData.DaltavoServices;
      }
    }

    /// <summary>
    /// Returns true if ANY server system of the IBM partition is detected connected to the IBM system. 
    /// (unmanaged server instances)
    /// </summary>
    public bool IsConnectedToIbmSystem
    {
      get
      {
        bool ret = false;
        // GetSession is asked for a connected session, so this throws NotConnectedException when
        // no session exists rather than opening a temporary one.
        using (SessionHandle handle = this.GetSession(this, true))
        {
          ret = handle.IsConnectedToIbmSystem;
        }
        return ret;
      }
    }

    /// <summary>
    /// Provides IBM system related services, own token 
    /// </summary>
    public IbmServices Ibm
    {
      get
      {
        return RootData.IbmServices;
      }
    }

    internal bool IsTransactionSupported
    {
      get
      {
        // Returns a constant true. VerifyTransactionSupport therefore never throws, and the commit
        // and rollback branches in SubmitChanges and UpdateMultiple always run.
        return true;
      }
    }

    /// <summary>
    /// Decides whether rows are identified by relative record number or by primary key.
    /// StartTracking rejects a retrieved row that has its own identity when this is
    /// AlwaysUsePrimaryKey.
    /// </summary>
    RowIdentityType rowIdentityType = RowIdentityType.UseRelativeRecordNumberWhenAvailable;

    protected internal abstract Lang GetLanguage(int language);
	
	protected internal abstract Type GetTypeFromCode(Int64 code);

	protected internal abstract Int64 GetCodeFromType(Type type);

	protected internal abstract object CreateObjectFromCode(Int64 code);

	protected abstract CultureSpecific CreateCultureSpecific();

    protected abstract DataSet CreateDataSet();

	protected abstract ContextEvents GetContextEvents();

	/// <summary>
	/// Written right after the serializer version by every Serialize overload that carries objects,
	/// and compared exactly when reading. Any difference raises
	/// SerializedContextVersionMismatchException.
	/// </summary>
	protected internal abstract string GetModelVersion();

	/// <summary>
	/// Written as an Int32 at the very start of every serialized string by BeginSerialization, and
	/// consumed again by VerifySerializerVersion.
	/// </summary>
	const int serializerVersion = 1;

    /// <summary>
    /// When true, UpdateRow refetches every field of a row after a successful insert or update and
    /// stores the fetched values on the row.
    /// </summary>
    bool updateLocalValuesAfterSubmitChanges = true;

    #region ContextOptions
    bool ContextOptions.UpdateLocalValuesAfterSubmitChanges
    {
      get
      {
        return this.updateLocalValuesAfterSubmitChanges;
      }
      set
      {
        this.updateLocalValuesAfterSubmitChanges = value;
      }
    }

    RowIdentityType ContextOptions.RowIdentityType
    {
      get
      {
        return this.rowIdentityType;
      }
      set
      {
        // Tracking IDs already issued depend on the identity type, so the change is refused once
        // the tracker holds any row. With tracking off or an empty tracker the new value is
        // accepted.
        if (this.tracker != null && this.tracker.Count > 0)
          throw new ChangeIdentityTypeFailException();

        this.rowIdentityType = value;
      }
    }

    /// <summary>
    /// The context's open configuration properties
    /// </summary>
    public ContextOptions Options
    {
      get
      {
        // Returns the context itself, so callers see exactly the explicit ContextOptions
        // implementation in this region.
        return this;
      }
    }

    /// <summary>
    /// Defaults for a new root context. A child copies most of them from its parent in the
    /// constructor. Serialize writes all of these except lockRowBeforeUpdate.
    /// </summary>
    DataSourceType dataSource = DataSourceType.Database;
    bool performBasicDataValidation = true;
    bool performServerValidation = true;
    bool checkUpdateConflicts = true;
    bool updateModifiedColumnsOnly = true;
    bool listAutoLoadEnabled = true;
    /// <summary>
    /// Upper bound, in milliseconds, used by LockRow. With the default of 3000, the sixteenth
    /// failed lock attempt throws AcquireUpdateLockTimeoutException.
    /// </summary>
    int attemptLockingWait = 3000; // m/s
    bool lockRowBeforeUpdate = true;
    bool autoDeleteDependentRecords = false;

    bool ContextOptions.PerformBasicDataValidation
    {
      get { return this.performBasicDataValidation; }
      set { this.performBasicDataValidation = value; }
    }

    bool ContextOptions.PerformServerValidationOnSubmitChanges
    {
      get { return this.performServerValidation; }
      set { this.performServerValidation = value; }
    }

    bool ContextOptions.CheckUpdateConflicts
    {
      get { return this.checkUpdateConflicts; }
      set { this.checkUpdateConflicts = value; }
    }


    bool ContextOptions.UpdateModifiedColumnsOnly
    {
      get { return this.updateModifiedColumnsOnly; }
      set { this.updateModifiedColumnsOnly = value; }
    }

    DataSourceType ContextOptions.DataSource
    {
      get { return this.dataSource; }
      set { this.dataSource = value; }
    }

    int ContextOptions.AttemptUpdateLockingWait
    {
      get { return this.attemptLockingWait; }
      set { this.attemptLockingWait = value; }
    }

    bool ContextOptions.LockRowBeforeUpdate
    {
      get { return this.lockRowBeforeUpdate; }
      set { this.lockRowBeforeUpdate = value; }
    }

    bool ContextOptions.AutoDeleteDependentRecords
    {
      get { return this.autoDeleteDependentRecords; }
      set { this.autoDeleteDependentRecords = value; }
    }

    bool ContextOptions.ListAutoLoadEnabled
    {
      get { return this.listAutoLoadEnabled; }
      set { this.listAutoLoadEnabled = value; }
    }

    /// <summary>
    /// Same test that VerifyIsDatabase performs before SubmitChanges and ValidateChanges are
    /// allowed to run.
    /// </summary>
    internal bool IsDb
    {
      get { return this.Options.DataSource == DataSourceType.Database; }
    }

    #endregion

    internal bool IsInitialized
    {
      get
      {
        // True once either the parent link or the root data has been assigned; RootData needs one
        // of the two to resolve.
        return (rootContext != null || rootData != null);
      }
    }

    /// <summary>
    /// Indicates if this context is connected to the server
    /// </summary>
    public bool IsConnected
    {
      get
      {
        bool ret = false;
        if (this.IsInitialized)
        {
          // A session object can exist while disconnected, so this needs both a non-null session
          // and that session's own IsConnected flag.
          ret = this.RootData.Session != null && this.RootData.Session.IsConnected;
        }
        return ret;
      }
    }

    // for serializing and deserializing parent-child relationship where the child does not hold a parent key
    private ObjectReferenceStore objectReferenceStore = null;

    public ObjectReferenceStore ObjectReferenceStore
    {
      get
      {
        // Created on first access. Serialize reads the field directly, so serializing does not
        // create an empty store.
        if (this.objectReferenceStore == null)
          this.objectReferenceStore = new ObjectReferenceStore();
        return this.objectReferenceStore;
      }
    }

    internal RootContextData RootData
    {
      get
      {
        // A child delegates to its parent. A chain of nested children walks upward until it
        // reaches a context that has its own root data.
        if (this.rootData == null)
          return this.rootContext.RootData;
        return this.rootData;
      }
    }

    internal CultureSpecific Localized
    {
      get
      {
        return this.RootData.CultureSpecific;
      }
    }

    internal DataSet DataSet
    {
      get
      {
        // Created lazily through the abstract factory. HasDataSet tests the field without
        // triggering creation.
        if (this.dataSet == null)
          this.dataSet = this.CreateDataSet();
        return this.dataSet;
      }
    }

    internal bool HasDataSet
    {
      get
      {
        return this.dataSet != null;
      }
    }

    internal bool ObjectTrackingEnabled
    {
      get
      {
        return this.tracker != null;
      }
      set
      {
        // Enabling creates an empty tracker. Disabling discards the tracker together with every
        // tracked entry. Setting the current value again changes nothing.
        if (this.tracker == null && value)
          this.tracker = new Dictionary<TrackingIdentity, DataObject>();
        else if (this.tracker != null && !value)
          this.tracker = null;
      }
    }


    /// <summary>
    /// Source of temporary tracking IDs for new rows in StartTracking, handed out as 1, 2, 3 and so
    /// on. Clear resets it to 1, and Serialize and Deserialize save and restore it.
    /// </summary>
    private long nextTemporaryID = 1;

    /// <summary>
    /// Caches for GetEntity, GetEntityGroup and GetColumnContainer. Each holds one instance per
    /// type or template for the life of this context.
    /// </summary>
    private readonly Dictionary< Type, Entity > entityDictionary = new Dictionary< Type, Entity >();
    private readonly Dictionary< Type, EntityGroup > groupDictionary = new Dictionary< Type, EntityGroup >();
    private readonly Dictionary<ViewTemplate, ColumnContainer> columnContainers = new Dictionary<ViewTemplate, ColumnContainer>();

    /// <summary>
    /// The subclass overrides called here (CreateConnectionSettings, GetDefaultLanguage,
    /// CreateCultureSpecific) run before the subclass's own constructor body. They must not rely on
    /// fields that body assigns.
    /// </summary>
    public Context( Context context, bool objectTrackingEnabled)
    {
      // Use the root context object if the context object is supplied; otherwise a new root context instance will be created.
      if (context != null)
      {
        // A child keeps a reference to its parent and never gets rootData of its own. Settings,
        // session, transaction flag and thread ID are all resolved through the parent.
        this.rootContext = context;

        // Taking the settings from a root context
        // We do not update the new root context's settings as we cannot guarantee thread safe access to
        // the original root context.

        this.rowIdentityType = context.rowIdentityType;
        this.dataSource = context.dataSource;
        this.performBasicDataValidation = context.performBasicDataValidation;
        this.performServerValidation = context.performServerValidation;
        this.checkUpdateConflicts = context.checkUpdateConflicts;
        this.updateModifiedColumnsOnly = context.updateModifiedColumnsOnly;
        this.listAutoLoadEnabled = context.listAutoLoadEnabled;
        this.attemptLockingWait = context.attemptLockingWait;
        // lockRowBeforeUpdate and updateLocalValuesAfterSubmitChanges are not copied here, so a
        // child starts with the field defaults for those two.
        this.autoDeleteDependentRecords = context.autoDeleteDependentRecords;
      }
      else
      {
        // Construct a new root context.
        ContextConnectionSettings settings = this.CreateConnectionSettings();

        int newLanguage = this.GetDefaultLanguage();
        // GetDefaultLanguage returns -1 unless it is overridden. Only a non-negative value
        // replaces the language number in the settings.
        if (newLanguage >= 0)
        {
          // Write out the new language value before instantiating the cultureSpecific object below so that it is loaded into RAM with the correct language
          settings.LanguageNo = newLanguage;
        }


        CultureSpecific cultureSpecific = this.CreateCultureSpecific();
        DaltavoServices systemService = new DaltavoServices(this);
        IbmServices ibmService = new IbmServices(this);

        // Once this is set the context is a root: VerifyRootContext passes, and Connect,
        // Disconnect and Dispose act on this data.
        this.rootData = new RootContextData(settings, cultureSpecific, systemService, ibmService);
      }

      // VerifyThread reads RootData, so it can only run after either rootContext or rootData has
      // been assigned above.
      this.VerifyThread();
      if (objectTrackingEnabled)
      {
        this.tracker = new Dictionary<TrackingIdentity,DataObject>();
      }
    }

   
   
    /// <summary>
    /// Maps each TrackingIdentity to its row. Null means object tracking is off, which
    /// SubmitChanges and ValidateChanges reject.
    /// </summary>
    Dictionary<TrackingIdentity, DataObject> tracker;

    DataSet dataSet;
    readonly Context rootContext;
    readonly RootContextData rootData;


    #region Connection

    /// <summary>
    /// Establish connection to the iSeries server. A context can only hold one connection. Thread-safe.
    /// </summary>
    /// <param name="server"></param>
    /// <param name="portNumber"></param>
    /// <param name="partition"></param>
    /// <param name="userName"></param>
    /// <param name="password"></param>
    public void Connect(string server, int portNumber, string partition, string userName, string password)
    {
        // Only a root context owns settings and a session. A child throws NotRootContextException
        // here before any setting is written.
        this.VerifyRootContext();

        ContextConnectionSettings properties = this.Properties;

        properties.Server = server;
        properties.PortNumber = portNumber;
        properties.Partition = partition;
        properties.UserName = userName;

        this.Connect(password);
    }

    /// <summary>
    /// Establish connection using the server settings specified in the context class definition in the build model. 
    /// A context can only hold one connection. Thread-safe.
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="password"></param>
    public void Connect(string userName, string password)
    {
      this.VerifyRootContext();

      ContextConnectionSettings properties = this.Properties;

      properties.UserName = userName;

      this.Connect(password);
    }

    /// <summary>
    /// Establish connection based on the server settings in the context class definition in the build model and the supplied password.
    /// </summary>
    /// <param name="password"></param>
    public void Connect(string password)
    {
      this.VerifyRootContext();
      Logging.Info("Start Connect");

    	// A live connected session is an error. A session that exists but is no longer connected
    	// is handed back to the pool, and a new one is then acquired with the password.
    	if (this.IsConnected)
    		throw new AlreadyConnectedException();

    	if (this.rootData.Session != null)
       {
        ConnectionPool.Current.Release(this.rootData.Session);
        this.rootData.Session = null;
       }

      // The password goes straight to the pool and is not stored in the settings the way server
      // and user name are.
      this.rootData.Session = Daltavo.Connection.ConnectionPool.Current.Acquire(this, password);

      Logging.Info("End Connect");
    }

    /// <summary>
    /// Disconnects the context from the IBM system.
    /// Does nothing against an already disconnected context.
    /// </summary>

    public void Disconnect()
    {
      this.VerifyRootContext();

      // A second call finds Session null and does nothing.
      if (this.RootData != null && this.RootData.Session != null)
      {
        ConnectionPool.Current.Release(this.RootData.Session);
        this.RootData.Session = null;
      }
    }

    void VerifyRootContext()
    {
      if (this.rootData == null)
      {
        throw new NotRootContextException();
      }
    }

    bool IsRootContext
    {
      get
      {
        return (this.rootData != null);
      }
    }

    /// <summary>
    /// Throws only when the root data holds a session that reports itself connected.
    /// </summary>
    internal void VerifyNotConnected()
    {
      if (this.IsConnected)
      {
        throw new InvalidOperationWhileConnectedException();
      }
    }
    #endregion

    #region Object attachment

    /// <summary>
    /// Registers the object reference so that the context is aware of it
    /// </summary>
    public void Attach(IRowObject dataObject)
    {
        // Arguments that are not a DataObject are ignored without error. An object already owned
        // by a context, this one included, is rejected. A leftover TrackingID is cleared so that
        // StartTracking can assign a fresh one.
        DataObject obj = dataObject as DataObject;
        if (obj != null)
        {
            if (obj.Context != null)
                throw new InvalidOperationException(Res.Text("Object belongs to another context. Detach first."));

            if (obj.TrackingID != TrackingIdentity.Empty)
                obj.TrackingID = TrackingIdentity.Empty;

            obj.Context = this;

            this.StartTracking(obj);
        }
    }

    /// <summary>
    /// Of all the objects which have been attached to this context (through Attach or through QuerySingle/GetRow), 
    /// detaches the specific object from this context.
    /// </summary>
    public void Detach(IRowObject dataObject)
    {
        // Clearing the relation change lists drops the row's pending relation edits. StopTracking
        // acts only while tracking is on; otherwise the row keeps its TrackingID.
        DataObject obj = dataObject as DataObject;
        if (obj != null)
        {
            if (obj.Context != this)
                throw new InvalidOperationException(Res.Text("Object does not belong to this context."));

            obj.Context = null;
            obj.ClearRelationChangeLists();
            this.StopTracking(obj);
        }
    }

    /// <summary>
    /// Only marks the row. Nothing reaches the server until SubmitChanges, where UpdateRow deletes
    /// the row and, on success, detaches it.
    /// </summary>
    public void Delete(IRowObject dataObject)
    {
        DataObject obj = dataObject as DataObject;
        if (obj != null)
        {
            if (obj.Context != this)
                throw new InvalidOperationException(Res.Text("Object does not belong to this context."));

            obj.TrackingContextState = DataObjectState.Deleted;
        }
    }

    /// <summary>
    /// Sets TrackingContextState to Unmodified, whatever state the row had before Delete was
    /// called.
    /// </summary>
    public void CancelDelete(IRowObject dataObject)
    {
        DataObject obj = dataObject as DataObject;
        if (obj != null)
        {
            if (obj.Context != this)
                throw new InvalidOperationException(Res.Text("Object does not belong to this context."));

            obj.TrackingContextState = DataObjectState.Unmodified;
        }
    }

    /// <summary>
    /// Any argument that is not a DataObject, null included, reports Unmodified.
    /// </summary>
    public DataObjectState GetObjectState(IRowObject dataObject)
    {
        DataObjectState state = DataObjectState.Unmodified;
        DataObject obj = dataObject as DataObject;
        if (obj != null)
        {
            state = obj.State;
        }
        return state;
    }

    #endregion

    #region Transactions

    void VerifyTransactionSupport()
    {
        if (!this.IsTransactionSupported)
            throw new TransactionNotSupportedException();
    }

    /// <summary>
    /// yes = true demands an open transaction; yes = false demands that none is open. The flag
    /// lives in RootData, so a child and its root share it.
    /// </summary>
    void VerifyInTransaction(bool yes)
    {
        if (yes && !this.RootData.IsInTransaction)
            throw new NotInTransactionException();
        else if (!yes && this.RootData.IsInTransaction)
            throw new AlreadyInTransactionException();
    }

    /// <summary>
    /// Only sets the shared flag; no server call is made. While the flag is set, SubmitChanges and
    /// UpdateMultiple leave the session uncommitted.
    /// </summary>
    public void BeginTransaction()
    {
        this.VerifyTransactionSupport();
        this.VerifyInTransaction(false);
        this.RootData.IsInTransaction = true;
    }

    /// <summary>
    /// Commits the current outstanding transaction to the server.
    /// </summary>
    public void CommitTransaction()
    {
        // The flag is cleared only after Commit returns, so a commit that throws leaves the
        // context still marked as in a transaction.
        this.VerifyTransactionSupport();
        this.VerifyInTransaction(true);

        using (SessionHandle handle = this.GetSession(this, true))
        {
            Session session = (Session)handle;
            session.Commit();
        }
        this.RootData.IsInTransaction = false;
    }

    /// <summary>
    /// Roll back the current outstanding transaction to the server.
    /// </summary>
    public void RollbackTransaction()
    {
        // As with commit, the flag stays set if Rollback throws. A connected session is required
        // in either case.
        this.VerifyTransactionSupport();
        this.VerifyInTransaction(true);

        using (SessionHandle handle = this.GetSession(this, true))
        {
            Session session = (Session)handle;
            session.Rollback();
        }
        this.RootData.IsInTransaction = false;
    }
    
    /// <summary>
    /// Clears all data objects tracked by the context object.
    /// </summary>
    public void Clear()
    {
        // Temporary IDs restart at 1 only after the tracker has been emptied. With tracking off,
        // only the counter is reset.
        if (this.tracker != null)
            this.tracker.Clear();

        this.nextTemporaryID = 1;
    }

    #endregion

    #region DataObject
    /// <summary>
    /// Requires tracking to be enabled, since it reads the tracker directly. An unknown identity
    /// yields null.
    /// </summary>
    internal DataObject GetTrackedObject(TrackingIdentity trackingId)
    {
        DataObject ret;
        if (!this.tracker.TryGetValue(trackingId, out ret))
            ret = null;
        return ret;
    }

    #endregion

    #region Serialize / Deserialize

    /// <summary>
    /// Serialize context to string.
    /// </summary>
    /// <returns></returns>
    public string Serialize()
    {
        // Written in this order: serializer version, model version, tracking flag, nine option
        // values, object register, nextTemporaryID, data set, reference list. Deserialize reads
        // the same sequence, so any change must be made on both sides.
        SerializationContext context;
        BinaryWriter bw;
        MemoryStream stream = this.BeginSerialization(out context, out bw);

        // write version of builder output
        bw.Write(this.GetModelVersion());

        // serialize the attributes of the context
        bw.Write(this.tracker != null);
        bw.Write((int)this.rowIdentityType);
        bw.Write((int)this.dataSource);
        bw.Write(this.checkUpdateConflicts);
        bw.Write(this.updateModifiedColumnsOnly);
        bw.Write(this.listAutoLoadEnabled);
        bw.Write(this.attemptLockingWait); // m/s
        bw.Write(this.performBasicDataValidation);
        bw.Write(this.performServerValidation);
        bw.Write(this.autoDeleteDependentRecords);

        // setup all the objects to serialise
        if (this.tracker != null)
        {
            // Every object that is later written by reference must be registered before
            // WriteObjectRegister. Tracked rows, the data set and the store's entries are
            // therefore all registered first.
            foreach (object row in this.tracker.Values)
                context.Register(row);
        }

        if (this.dataSet != null)
            context.Register(this.dataSet);

        if (this.objectReferenceStore != null)
        {
            foreach (object obj2 in this.objectReferenceStore)
                context.Register(obj2);
        }


        // serialize all the objects
        context.WriteObjectRegister(bw);

        // serialize the attributes of the objects
        bw.Write(this.nextTemporaryID);

        // serialize the references
        context.WriteObject(this.dataSet, bw);

        context.WriteList<DataObject>(this.objectReferenceStore, bw);

        return this.EndSerialization(stream);
    }

    /// <summary>
    /// Deserialize string content into this context. This method is intended for the root context of a new context object, 
    /// and any settings and cached data in the context will be lost.
    /// </summary>
    /// <param name="content"></param>
  public void Deserialize(string content)
    {
        // Meant for a fresh root context. The tracker is replaced, the options are overwritten,
        // and every registered DataObject gets this context as its owner, so previously tracked
        // rows are dropped.
        SerializationContext context;
        BinaryReader br;

        this.BeginDeserialization(content, out context, out br);

        // read version of builder output
        string builderVersion = br.ReadString();

        if (builderVersion != this.GetModelVersion())
        {
         
          throw new SerializedContextVersionMismatchException(builderVersion, this.GetModelVersion());
        }

        // The tracker is discarded before the flag is read. If the stream says tracking was off,
        // the context ends with tracking disabled.
        this.tracker = null;

        // serialize the attributes of the context
        bool objectTrackingEnabled = br.ReadBoolean();
        if (objectTrackingEnabled)
        {
            this.tracker = new Dictionary<TrackingIdentity,DataObject>();
        }

        this.rowIdentityType = (RowIdentityType)br.ReadInt32();
        this.dataSource = (DataSourceType)br.ReadInt32();
        this.checkUpdateConflicts = br.ReadBoolean();
        this.updateModifiedColumnsOnly = br.ReadBoolean();
        this.listAutoLoadEnabled = br.ReadBoolean();
        this.attemptLockingWait = br.ReadInt32();
        this.performBasicDataValidation = br.ReadBoolean();
        this.performServerValidation = br.ReadBoolean();
        this.autoDeleteDependentRecords = br.ReadBoolean();


        context.ReadObjectRegister(br);

        // setup objects
        foreach (object row in context.RegisteredObjects)
        {
            DataObject obj = row as DataObject;
            if (obj != null)
            {
                obj.Context = this;
                // Rows are put back under their serialized TrackingID without going through
                // Attach, so temporary IDs from the source are kept. nextTemporaryID is then read
                // from the same stream.
                if (this.tracker != null && obj.TrackingID != TrackingIdentity.Empty)
                {
                    this.tracker[obj.TrackingID] = obj;
                }
            }
        }

        this.nextTemporaryID = br.ReadInt64();
        this.dataSet = context.ReadObject<DataSet>(br);
        if (this.dataSet != null)
            this.dataSet.Context = this;

        this.objectReferenceStore = null;

        // A null list leaves objectReferenceStore null, and the property creates an empty store on
        // its next access.
        ICollection<DataObject> c = context.ReadList<DataObject>(br);
        if (c != null)
        {
            this.objectReferenceStore = new ObjectReferenceStore();
            this.objectReferenceStore.AddRange(c);
        }
    }


    /// <summary>
    /// Serialize a collection of data objects in this context.
    /// </summary>
    /// <param name="objs"></param>
    /// <returns></returns>
    public string Serialize(ICollection<DataObject> objs)
    {
        SerializationContext context;
        BinaryWriter bw;
        MemoryStream stream = this.BeginSerialization(out context, out bw);

        // Unlike the full-context form, no options, tracker flag or nextTemporaryID are written.
        // DeserializeObjects reads only the model version, the register and the list.
        foreach (DataObject obj in objs)
            
            context.Register(obj);

        // write version of builder output
        bw.Write(this.GetModelVersion());

        context.WriteObjectRegister(bw);
        context.WriteList<DataObject>(objs, bw);

        return this.EndSerialization(stream);
    }

    /// <summary>
    /// Deserialize string content into a collection of data objects belonging to this context.
    /// </summary>
    /// <param name="content"></param>
    /// <returns></returns>
    public DataObject[] DeserializeObjects(string content)
    {
        SerializationContext context;
        BinaryReader br;

        this.BeginDeserialization(content, out context, out br);

        // read version of builder output
        string builderVersion = br.ReadString();

        if (builderVersion != this.GetModelVersion())
        {
         
          throw new SerializedContextVersionMismatchException(builderVersion, this.GetModelVersion());
        }

        // get all the objects
        context.ReadObjectRegister(br);

        // setup objects
        foreach (object row in context.RegisteredObjects)
        {
            // Each deserialized object goes through Attach, so it gets a fresh TrackingID in this
            // context; new rows take temporary IDs from nextTemporaryID.
            DataObject obj = row as DataObject;
            if (obj != null)
                this.Attach(obj);
        }

        // get the object references
        ICollection<DataObject> ret = context.ReadList<DataObject>(br);

        List<DataObject> list = new List<DataObject>();
        if (ret != null)
        {
            list.AddRange(ret);
        }
        // A null list yields an empty array rather than null.
        return list.ToArray();
    }

    /// <summary>
    /// Deserialize string content into a collection of data objects belonging to this context. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="content"></param>
    /// <returns></returns>
    public T[] DeserializeObjects<T>(string content) where T : DataObject
    {
        DataObject[] objs = this.DeserializeObjects(content);

        // Each element is cast to T, so an object of another DataObject type raises
        // InvalidCastException.
        return Array.ConvertAll<DataObject, T>(objs, delegate(DataObject o) { return (T)o; });
    }

    public string Serialize(DataObject obj)
    {
        SerializationContext context;
        BinaryWriter bw;
        MemoryStream stream = this.BeginSerialization(out context, out bw);

      context.Register(obj);

        // write version of builder output
        bw.Write(this.GetModelVersion());

        context.WriteObjectRegister(bw);
        context.WriteObject(obj, bw);

        return this.EndSerialization(stream);
    }

    public DataObject DeserializeObject(string content)
    {
        SerializationContext context;
        BinaryReader br;

        // Same format as Serialize(DataObject). Every registered object is attached here, not only
        // the one that is returned.
        this.BeginDeserialization(content, out context, out br);

        // read version of builder output
        string builderVersion = br.ReadString();

        if (builderVersion != this.GetModelVersion())
        {

          throw new SerializedContextVersionMismatchException(builderVersion, this.GetModelVersion());
        }

        // get all the objects
        context.ReadObjectRegister(br);

        // setup objects
        foreach (object row in context.RegisteredObjects)
        {
            DataObject obj = row as DataObject;
            if (obj != null)
                this.Attach(obj);
        }

        return context.ReadObject<DataObject>(br);
    }

    public string Serialize(ApplyChangesException exception)
    {
        SerializationContext context;
        BinaryWriter bw;
        MemoryStream stream = this.BeginSerialization(out context, out bw);

        exception.Serialize(context, bw);

        // Produces the same Base64 text that EndSerialization would. The exception writes its own
        // content after the serializer version, and no model version is included.
        return Convert.ToBase64String(stream.ToArray());
    }

    public ApplyChangesException DeserializeApplyChangesException(string content)
    {
        SerializationContext context;
        BinaryReader br;

        // No model version is read, matching Serialize(ApplyChangesException), which writes none.
        this.BeginDeserialization(content, out context, out br);

        return ApplyChangesException.Deserialize(context, br);
    }

    public string Serialize(DataValidationResult dvr)
    {
        SerializationContext context;
        BinaryWriter bw;
        MemoryStream stream = this.BeginSerialization(out context, out bw);

        dvr.Serialize(context, bw);

        return this.EndSerialization(stream);
    }

    /// <summary>
    /// Deserialize the specified string to validation result.
    /// </summary>
    /// <param name="content"></param>
    /// <returns></returns>
    public DataValidationResult DeserializeDataValidationResult(string content)
    {
        SerializationContext context;
        BinaryReader br;

        this.BeginDeserialization(content, out context, out br);

        return DataValidationResult.Deserialize(context, br);
    }

    public string Serialize(FunctionInvokeInfo invokeInfo)
    {
        SerializationContext context;
        BinaryWriter bw;
        MemoryStream stream = this.BeginSerialization(out context, out bw);
        invokeInfo.Serialize( context, bw );
        return this.EndSerialization(stream);
    }

    public void DeserializeFunctionInvokeInfo( string content, FunctionInvokeInfo target )
    {
        SerializationContext context;
        BinaryReader br;

        this.BeginDeserialization(content, out context, out br );
        // The target is filled in place. The generic overload does the same on a newly created T.
        target.Deserialize(context, br );
    }

    public T DeserializeFunctionInvokeInfo<T>( string content ) where T : FunctionInvokeInfo, new()
    {
        SerializationContext context;
        BinaryReader br;

        this.BeginDeserialization(content, out context, out br);
        T a = new T();
        a.Deserialize(context, br);
        return a;
    }

    MemoryStream BeginSerialization(out SerializationContext sc, out  BinaryWriter writer)
    {

      // Every serialized string starts with the Int32 serializer version written below, so every
      // reader begins with VerifySerializerVersion.
      MemoryStream memoryStream = new MemoryStream();
      writer = new BinaryWriter(memoryStream);
      

      sc = new SerializationContext(this);


      writer.Write(Context.serializerVersion);


      return memoryStream;
    }

    string EndSerialization(MemoryStream stream)
    {
        return Convert.ToBase64String(stream.ToArray());
    }

    void BeginDeserialization(string content, out SerializationContext sc, out BinaryReader reader)
    {
        // Content must be valid Base64; Convert.FromBase64String throws FormatException otherwise.
        MemoryStream p = new MemoryStream(Convert.FromBase64String(content));

        sc = new SerializationContext(this);

      reader = new BinaryReader(p);
      this.VerifySerializerVersion(reader);
    }


    #endregion

    #region Other methods

    public ITable GetTableByName(string name)
    {
        ITable table = null;

        // Both sides are upper-cased and the argument is also trimmed, so " orders " matches a
        // view named Orders. The first match wins, null comes back when nothing matches, and a
        // null name throws on Trim.
        name = name.Trim().ToUpperInvariant();

        foreach (ITable t in this.GetAllViews())
        {
            if (t.Name.ToUpperInvariant() == name)
            {
                table = t;
                break;
            }
        }

        return table;
    }

    public ITable[] GetAllTables()
    {
        // Each View is cast to ITable, which throws InvalidCastException for a view that does not
        // implement it.
        View[] views = this.GetAllViews();
        ITable[] tables;

        tables = new ITable[views.Length];
        for (int i = 0; i < views.Length; i++)
            tables[i] = (ITable)views[i];

        return tables;
    }
    #endregion

    #region Private/internal Methods

    internal void SynchronizeFields(Session session, ICollection<FieldDefinition> fieldDefs, List<string> errorList, out Exception exception)
    {
        // Missing names accumulate in errorList, which may already hold entries from the caller.
        // Once that list is non-empty, the exception is rebuilt after each definition, so at the
        // end it names every collected field. It is returned through the out parameter, not
        // thrown.
        exception = null;

        foreach (FieldDefinition def in fieldDefs)
        {
            Field field = this.GetField(def.Name);

            if (field != null)
            {
                field.CreateDaltavoFieldDefinition(session);
            }
            else
            {
                errorList.Add(def.Name);
            }

            if (errorList.Count > 0)
            {
                exception = new FieldsNotFoundException(errorList.ToArray());
            }
        }
    }

    /// <summary>
    /// used to handle any infrastructure code
    /// </summary>
    private void VerifyThread()
    {
        // Every guarded operation must run on the managed thread recorded in RootData.ThreadId.
        // Children read the root's value, so they are bound to the same thread.
        if (this.RootData.ThreadId != Thread.CurrentThread.ManagedThreadId)
        {
            throw new CrossThreadException();
        }
    }

    void VerifyIsDatabase()
    {
        if (this.Options.DataSource != DataSourceType.Database)
        {
            throw new DatasetUnsupportedOperationException();
        }
    }

    void VerifySerializerVersion(BinaryReader reader)
    {
      // Consumes the Int32 header so the reader is positioned on the payload. The value that is
      // read is discarded.
      reader.ReadInt32();
    }

    /// <summary>
    /// Overrides return a language number. -1, or any other negative value, keeps the number
    /// already in the connection settings.
    /// </summary>
    protected virtual int GetDefaultLanguage()
    {
      return -1;
    }

    internal ColumnContainer GetColumnContainer(ViewTemplate viewTemplate)
    {
        // One ColumnContainer per ViewTemplate is built on first request and reused afterwards.
        this.VerifyThread();
        ColumnContainer a;
        if (! this.columnContainers.TryGetValue(viewTemplate, out a))
        {
            a = viewTemplate.CreateColumnContainer(this);
            this.columnContainers.Add(viewTemplate, a);
        }
        return a;
    }

    internal T GetRow<T>(object id) where T : DataObject, new()
    {
        // id is either a boxed Int64 row identity or an object[] of primary key values. Tracking
        // is skipped for an empty key array, so a new object is always created in that case. A
        // tracked match is Reset and reused, so repeated calls with the same key return the same
        // instance.
        DataObject obj = null;

        bool multipleIds = id is object[];
        bool useTracking = this.ObjectTrackingEnabled;
        if (multipleIds)
            useTracking = useTracking && ((object[])id).Length > 0;   // do not use tracking for physical entities

        if (useTracking)
        {
            TrackingIdentity trackingId;
            if (multipleIds)
            {
                object[] keyValues = (object[])id;
                // Composite keys become a string tracking key; for example, {42, "AB"} gives
                // "42$AB".
                string idAsString = Context.GenerateDataObjectPrimaryKeysAsString(keyValues);
                trackingId = new TrackingIdentity(typeof(T), idAsString);
            }
            else
            {
                // Unboxing requires the object to be exactly an Int64; a boxed int would throw
                // InvalidCastException.
                trackingId = new TrackingIdentity( typeof(T), (Int64) id);
            }

            if (! this.tracker.TryGetValue(trackingId, out obj))
                obj = null;
        }

        if (obj != null)
            obj.Reset();
        else
            obj = (DataObject) new T();

        if (multipleIds)
        {
            obj.HasIdentity = false;
            obj.SetPrimaryKeyFieldValues((object[])id, true);
        }
        else
        {
            obj.ID = (Int64)id;
        }

        // A reused tracked object already belongs to this context. Only a newly created object is
        // attached, which also adds it to the tracker.
        if (obj.Context == null)
            this.Attach(obj);

        return (T)obj;
    }

    protected internal T GetEntity<T>() where T : Entity, new()
    {
        // One instance per entity type; Context is set before the instance enters the cache.
        this.VerifyThread();
        Entity retObj;
        if (!this.entityDictionary.TryGetValue(typeof(T), out retObj))
        {
            retObj = new T();
            retObj.Context = this;
            this.entityDictionary[typeof(T)] = retObj;
        }
        return (T)retObj;
    }

    protected T GetEntityGroup<T>() where T : EntityGroup, new()
    {
        // Works like GetEntity, except that the group receives this context through Initialize
        // before it is cached.
        this.VerifyThread();
        EntityGroup retObj;
        if (!this.groupDictionary.TryGetValue(typeof(T), out retObj))
        {
            retObj = new T();
            retObj.Initialize(this);
            this.groupDictionary[typeof(T)] = retObj;
        }
        return (T)retObj;
    }

    internal static string GenerateDataObjectPrimaryKeysAsString(object[] keyValues)
    {
        // Each key value must be non-null, since ToString is called on it. The texts are joined
        // with "$" in array order.
        string[] strs = Array.ConvertAll<object, string>(keyValues, delegate(object o) { return o.ToString(); });
        return String.Join("$", strs);
    }

    #endregion


     #region Update methods
    public void SubmitChanges()
    {
        // With server validation on, the whole submit pipeline first runs once as a simulation,
        // and any invalid object stops the submit before a row is locked. Failures and conflicts
        // from the real run are thrown together in one ApplyChangesException.
        this.VerifyThread();
        this.VerifyIsDatabase();

        if (!this.ObjectTrackingEnabled)
            throw new InvalidOperationException(Res.Text("SubmitChanges can only be called on an updatable context.\nYou must specify if a context is updatable when instantiating it (by specifying 'true' as the parameter).\nDataContext context = new DataContext(true)"));

        if (this.Options.PerformServerValidationOnSubmitChanges)
        {
            DataValidationResult dvr = this.ValidateChanges();
            if (!dvr.IsSuccessful)
            {
                throw new ApplyChangesException(dvr.InvalidObjects, null);
            }
        }

        IList<DataObjectErrorInfo> failList;
        IList<ObjectChangeConflict> conflictList;

        this.SubmitChanges(false, out failList, out conflictList);

        if (failList.Count > 0 || conflictList.Count > 0)
        {
            throw new ApplyChangesException(failList, conflictList);
        }
    }

    /// <summary>
    /// Does a simulated update of all objects of this context. 
    /// Any exceptions occurred during the underlying commucations will still be thrown.
    /// </summary>
    /// <returns></returns>
    public DataValidationResult ValidateChanges()
    {
        // Runs the private SubmitChanges as a simulation: no row is locked, no conflict check
        // runs, and the file operations receive simulateOnly. The pre-phase foreign key transfer
        // still changes local field values. Only the failure list is copied into the result.
        this.VerifyThread();
        this.VerifyIsDatabase();

        if (!this.ObjectTrackingEnabled)
            throw new InvalidOperationException(Res.Text("Object tracking is not enabled"));

        DataValidationResult ret = new DataValidationResult();
        IList<DataObjectErrorInfo> failList;
        IList<ObjectChangeConflict> conflictList;
        this.SubmitChanges(true, out failList, out conflictList);

        foreach (DataObjectErrorInfo doei in failList)
        {
            ret.Add(doei);
        }
        return ret;
    }
    #endregion

    #region DefaultValues
    public void SetDefaultValues(IRowObject dataObject)
    {
        // Makes two passes over the fields. The first collects each distinct SysVarDefinition so
        // all system variables are fetched in one GetSystemVariableValues call. The second writes
        // every non-null default: plain values directly, system variables from the lookup.
        var obj = dataObject as DataObject;

        if (obj != null)
        {

            // Using the builder defined default value as a prototype/ 'fast-query' strategy
            List<SysVarDefinition> newList = new List<SysVarDefinition>();
            foreach (Field field in obj.BaseViewTemplate.AllFields)
            {
                if (field.DefaultValue is SysVarDefinition)
                {
                    SysVarDefinition sysvarItem = (SysVarDefinition)field.DefaultValue;
                    if (!newList.Contains(sysvarItem))
                        newList.Add(sysvarItem);
                }
            }


            Dictionary<SysVarDefinition, object> lookup = new Dictionary<SysVarDefinition, object>();


            if (newList.Count > 0)
            {
                // Values come back in the same order as newList, which is how index x pairs each
                // definition with its value.
                object[] returnArray = this.GetSystemVariableValues(newList.ToArray());

                for (int x = 0; x < newList.Count; x++)
                {
                    SysVarDefinition key = newList[x];
                    lookup[key] = returnArray[x];
                }
            }


            foreach (Field field in obj.BaseViewTemplate.AllFields)
            {
                object defaultValue = null;
                if (field.DefaultValue is SysVarDefinition)
                {
                    SysVarDefinition newSysVariable = (SysVarDefinition)field.DefaultValue;
                    if (!lookup.TryGetValue(newSysVariable, out defaultValue))
                        defaultValue = null;
                }
                else
                {
                    defaultValue = field.DefaultValue;
                }

                // A null default, including a system variable the server did not return, leaves
                // the field untouched.
                if (defaultValue != null)
                {
                    obj.SetValue(field, defaultValue, false);
                }
            }
        }
    }
    #endregion

    #region Database specific methods
    public static void SetDbNullValue(Type type, object value)
    {
        // DbNullValues is static on DataObject, so this affects every context in the process.
        DataObject.DbNullValues[type] = value;
    }

    /// <summary>
    /// Enables communication logging
    /// </summary>
    /// <param name="logLevel">Specifies which type of packets will be logged.</param>
    public static void EnableCommLogging(bool enabled, LogLevel logLevel)
    {
        // Enable/disable logging
        SessionManager.EnableLogging(enabled);
        // Set what to log
        commLogLevel = logLevel;
    }

    /// <summary>
    /// Static level, shared by all contexts and assigned by EnableCommLogging.
    /// </summary>
    internal static LogLevel commLogLevel = (LogLevel)int.MinValue;


    public static void DisableUnmanaged()
    {
        SessionManager.DisableUnmanaged();
    }

    public object GetDbNullValue(Type type)
    {
        // Returns null when SetDbNullValue was never called for the type.
        object v;
        if (!DataObject.DbNullValues.TryGetValue(type, out v))
            v = null;
        return v;
    }

    #region SysService functions
    internal object[] GetSystemVariableValues(params SysVarDefinition[] variables)
    {
        // Names already cached are answered from RootData.SysVarCache. The rest go to the server
        // in one batch, and serverInsertAtList records each request's slot in the result. Example:
        // A cached, B static, C dynamic gives a batch of [B, C], slots [1, 2] and caching [true,
        // false]; afterwards B is cached and C is fetched again next time. A result that does not
        // exist leaves its slot null.
        object[] values = new object[variables.Length];

        List<SystemVariableInfo> serverQueryList = new List<SystemVariableInfo>();
        List<string> serverNameList = new List<string>();
        List<int> serverInsertAtList = new List<int>();
        List<bool> cacheList = new List<bool>();

        for (int i = 0; i < variables.Length; i++)
        {
            SysVarDefinition definition = variables[i];

            // get description
            string name = definition.Name;

            // query cache
            object cacheValue;
            if (this.RootData.SysVarCache.TryGetValue(name, out cacheValue))
            {
                values[i] = cacheValue;
            }
            else
            {
                // query server-side
                SystemVariableInfo serverQuery = new SystemVariableInfo();
                serverQuery.Name = name;
                serverQuery.DataType = definition.IsNumeric ? SystemVariableDataType.Numeric : SystemVariableDataType.String;
                serverQuery.Length = definition.Length;
                serverQuery.Decimals = definition.Decimals;
                serverQuery.EvaluationRoutineName = definition.Program;
                serverQuery.EvaluationRoutineType = definition.IsFunction ? SystemVariableEvaluationRoutineType.Function : SystemVariableEvaluationRoutineType.Program;
                bool cacheResult = !definition.IsDynamic;

                serverQueryList.Add(serverQuery);
                serverInsertAtList.Add(i);
                serverNameList.Add(name); // only required if caching results
                cacheList.Add(cacheResult);
            }
        }

        if (serverQueryList.Count > 0)
        {
            // A connected session is required, so an uncached variable on a disconnected context
            // throws NotConnectedException.
            using (SessionHandle handle = this.GetSession(this, true))
            {
                Session session = (Session)handle;
                SystemVariableQueryResult[] results = session.GetSystemVariableValues(serverQueryList.ToArray());
                for (int i = 0; i < results.Length; i++)
                {
                    SystemVariableQueryResult result = results[i];
                    if (result.Exists)
                    {
                        int pos = serverInsertAtList[i];
                        values[pos] = result.Value;

                        // if cacheable, update cache
                        bool enableCache = cacheList[i];
                        if (enableCache)
                        {
                            string name = serverNameList[i];
                            this.RootData.SysVarCache[name] = result.Value;
                        }
                    }
                }
            }
        }

        return values;
    }
    #endregion

    void UpdateAllObjectsForeignKeys(bool isBeforeUpdate)
    {
        // Requires the tracker. It is called with true before any server work and with false after
        // each successful update pass.
        FKUpdateInfo updateInfo = new FKUpdateInfo(isBeforeUpdate);

        foreach (DataObject obj in this.tracker.Values)
        {
            this.UpdateForeignKeys(obj, updateInfo);
        }
    }


    /// <summary>
    /// Carries the current phase, so each relationship's BeforeDatabaseUpdate or
    /// AfterDatabaseUpdate setting can be matched against it.
    /// </summary>
    public class FKUpdateInfo
    {
        public readonly bool IsBeforeUpdate;
        public FKUpdateInfo(bool isBeforeUpdate)
        {
            this.IsBeforeUpdate = isBeforeUpdate;
        }
    }

    void UpdateForeignKeys(DataObject obj, FKUpdateInfo updateInfo)
    {
        // Recursion runs through UpdateChildrenForeignKeys and UpdateParentForeignKeys, so a key
        // change spreads down child lists and up through parent objects within the same phase.
        if (obj.IsDeletedOrDetached)
            return;

        foreach (SubListBase subListBase in obj.Relations)
        {
            // Skip if no auto transfer is specified
            if (subListBase.ForeignKeysAutoTransferFor == RelationshipAutoTransferForeignKeyValuesFor.None)
                continue;

            bool isAutoTransferTiming = false;

            // Each relationship acts in one phase only: BeforeDatabaseUpdate in the pre-phase,
            // AfterDatabaseUpdate after an update pass, and any other value never.
            switch (subListBase.ForeignKeysAutoTransfer)
            {
                case RelationshipAutoTransferForeignKeyValues.BeforeDatabaseUpdate:
                    isAutoTransferTiming = updateInfo.IsBeforeUpdate;
                    break;
                case RelationshipAutoTransferForeignKeyValues.AfterDatabaseUpdate:
                    isAutoTransferTiming = !updateInfo.IsBeforeUpdate;
                    break;
                default:
                    // OFF. Never performs auto transfer
                    break;
            }

            if (!isAutoTransferTiming)
                continue;

            // Setup PK-FK values to the children based on the parent's PK values
            bool isChild = true;
            SubObject subObj = subListBase as SubObject;
            if (subObj != null)
            {
                // Plain sub-lists keep the keys in the children. A SubObject whose keys sit on
                // this row's side is handled by copying the parent's values into this row.
                isChild = (subObj.ForeignKeysLocation == RelationshipForeignKeysLocation.Child);
            }

            if (isChild)
                this.UpdateChildrenForeignKeys(subListBase, updateInfo);
            else
                this.UpdateParentForeignKeys(obj, subObj, updateInfo);
        }
    }

    /// <summary>
    /// These three tests read bit flags from ForeignKeysAutoTransferFor. For example, NewRelation |
    /// ExistingRelation updates added and existing children but leaves removed ones alone.
    /// </summary>
    private bool AdjustFKForNewRelations(SubListBase relationship)
    {
        return (relationship.ForeignKeysAutoTransferFor & RelationshipAutoTransferForeignKeyValuesFor.NewRelation) != 0;
    }

    private bool AdjustFKForExistingRelations(SubListBase relationship)
    {
        return (relationship.ForeignKeysAutoTransferFor & RelationshipAutoTransferForeignKeyValuesFor.ExistingRelation) != 0;
    }

    private bool AdjustFKForRemovedRelations(SubListBase relationship)
    {
        return (relationship.ForeignKeysAutoTransferFor & RelationshipAutoTransferForeignKeyValuesFor.RemovedRelation) != 0;
    }

  
    void UpdateChildrenForeignKeys(SubListBase relationship, FKUpdateInfo updateInfo)
    {
        // compare retrieved values aganist current values
        List<DataObject> allUpdatingObjects = new List<DataObject>();

        if (this.AdjustFKForNewRelations(relationship))
            allUpdatingObjects.AddRange(relationship.NewRelationships);
        if (this.AdjustFKForExistingRelations(relationship))
            allUpdatingObjects.AddRange(relationship.ExistingRelationships);


        if (allUpdatingObjects.Count > 0)
        {
            // get the set of parent's PKs
            object[] parentPKs = relationship.RetrieveParentPrimaryKeyFieldValues();

            // set the FK field values

            foreach (DataObject updatingChild in allUpdatingObjects)
            {
                if (updatingChild.IsDeletedOrDetached)
                    continue;

                for (int i = 0; i < parentPKs.Length; i++)
                {
                    LinkExpression link = relationship.Links[i];
                    object value = parentPKs[i];
                    updatingChild.SetValue(link.Field, value, false);
                }

                this.UpdateForeignKeys(updatingChild, updateInfo);
            }
        }



        if (this.AdjustFKForRemovedRelations(relationship))
        {
            // --------------------------------------------
            // Follow the builder's setting in SubList
            // --------------------------------------------
            // Throw exception when attempting to delete the children by setting this parent's PK to null
            // because ~SubList is an absolutely composed relationship (composition + aggregation) in which the child is mandatory
            // and sets the child's FK to null which violates the RI of DB2/PF (since it is not a violation of the RI to set the entire row
            // to deleted to honour the absolute composition)
            // an SDK user who attempts to delete the children or this parent on the client side needs to call Delete method explicitly instead
            // of setting any PK to null to achieve it
            foreach (DataObject detachedChild in relationship.DeletedRelationships)
            {
                if (detachedChild.IsDeletedOrDetached)
                    continue;

                if (relationship is SubList)
                {
                    // Delete only marks the child; UpdateRow removes it during the update passes.
                    this.Delete(detachedChild);
                }
                else // -- relationship.IsAssociation, this part is currently unused
                {
                    foreach (LinkExpression link in relationship.Links)
                    {
                        detachedChild.SetValue(link.Field, link.Field.RetrieveDefaultValue(this), false);
                        this.UpdateForeignKeys(detachedChild, updateInfo);
                    }
                }
            }
        }
    }

    void UpdateParentForeignKeys(DataObject obj, SubObject relationship, FKUpdateInfo updateInfo)
    {
        // NOTE: Only SubObject's FK can be located at parent (eg. Many-To-One, Many-To-Many), and the relationship must not be a composition

        // To set parent's PK's value to use as the new FK values in the child, compare the retrieved values with current values 
        bool shouldUpdateParentsFK = false;
        if (this.AdjustFKForNewRelations(relationship) && relationship.NewRelationships.Count > 0
            || this.AdjustFKForRemovedRelations(relationship) && relationship.DeletedRelationships.Count > 0
            || this.AdjustFKForExistingRelations(relationship) && relationship.ExistingRelationships.Count > 0)
        {
            shouldUpdateParentsFK = true;
        }


        if (shouldUpdateParentsFK)
        {
            bool relationshipIsColumnOnly = true;
            foreach (LinkExpression link in relationship.Links)
            {
                ColumnLinkExpression columnLink = link as ColumnLinkExpression;
                if (columnLink == null)
                {
                    relationshipIsColumnOnly = false; break; // Not supporting auto transfer when link is defined by implementation for SubObject
                }
            }

            if (relationshipIsColumnOnly)
            {
                DataObject parent = Daltavo.Util.Utility.First<DataObject>(relationship.AllObjects);
                // A missing or deleted parent leaves this row's key fields unchanged.
                if (parent == null || parent.IsDeletedOrDetached)
                    return; // Not supporting NULL as no relation exists at the moment

                {
                    // Updating parent FK by selfish change
                    this.UpdateForeignKeys(parent, updateInfo);

                    foreach (LinkExpression link in relationship.Links)
                    {
                        ColumnLinkExpression columnLink = link as ColumnLinkExpression;
                        object value;
                        if (parent != null)
                            value = parent.GetValue(columnLink.Field);
                        else
                            value = columnLink.ParentField.RetrieveDefaultValue(this);

                        obj.SetValue(columnLink.ParentField, value, false);
                    }
                }
            }
        }
    }

    void LockAndDetectConflictAndUpdateRow(IEnumerable<DataObject> objects, bool simulateOnly,
        bool doUpdate, bool firstPass, Session session, Dictionary<DataObject, object> locks, IList<DataObjectErrorInfo> errorInfo, IList<ObjectChangeConflict> conflictInfo)
    {
        // Called once with doUpdate false to lock and check every candidate, then repeatedly with
        // doUpdate true. Rows already in locks are not locked or checked again. With
        // LockRowBeforeUpdate off nothing enters locks, so the conflict check repeats on every
        // call. New rows are never locked.
        foreach (DataObject obj in objects)
        {
            // Retrieved-only objects will never has modification, thus we only consider the objects which are marked as SaveOnSubmit
            bool objectHasModification = obj.State == DataObjectState.Modified;

            // With UpdateModifiedColumnsOnly off, Unmodified rows are candidates too in first-pass
            // calls, so they are locked and rewritten with all available fields. Later passes
            // consider only rows that really changed.
            if (!this.Options.UpdateModifiedColumnsOnly)
            {
                // If the option (UpdateModifiedColumnsOnly) is disabled, modification flag does not matter
                if (firstPass)
                {
                    // In first pass, only not-modified object has possibility to be actually updated afterwards
                    objectHasModification = objectHasModification || (obj.State == DataObjectState.Unmodified);
                }
            }

            if (objectHasModification || obj.State == DataObjectState.Deleted || obj.State == DataObjectState.New || obj.MarkedForAutoDelete)
            {
                // ------------- PHASE 1 Locking/Conflict detection
                // lock the row if not yet locked
                if (obj.State != DataObjectState.New && !simulateOnly)
                {
                    if (!locks.ContainsKey(obj))
                    {
                        if (this.Options.LockRowBeforeUpdate)
                        {
                            Logging.Info("Locking row", obj);
                            object lockToken = this.LockRow(obj);
                            locks.Add(obj, lockToken);
                        }

                        // check update conflict
                        if (this.Options.CheckUpdateConflicts)
                        {
                            this.DetectUpdateConflict(obj, conflictInfo);
                        }
                    }
                }

                // Abort update phase when error occurs
                if (!simulateOnly)
                {
                    // doUpdate is the method's own copy: once an error or conflict is recorded,
                    // the remaining rows of this call are skipped. In simulation it stays as
                    // passed, so every row is simulated and all failures are collected.
                    if (doUpdate)
                    {
                        doUpdate = conflictInfo.Count == 0 && errorInfo.Count == 0;
                    }
                }

                if (doUpdate)
                {
                    // ------------- PHASE 2: update the row
                    this.UpdateRow(obj, session, simulateOnly, errorInfo, conflictInfo, firstPass);
                }
            }
        }
    }

    void SubmitChanges(bool simulateOnly, out IList<DataObjectErrorInfo> errorInfo, out IList<ObjectChangeConflict> conflictInfo)
    {
        // Phases run in order: foreign key pre-transfer, ordering of candidates, one locking and
        // conflict pass, update passes until no row changes, commit or rollback, and unlocking in
        // finally. File errors land in the lists; any other exception is caught, logged and
        // rethrown after the rollback.
        Logging.Info("Begin submit changes...");

        // ------------- PRE-PHASE: Give chance for selfish-change of keys by key transfer
        this.UpdateAllObjectsForeignKeys(true);

        errorInfo = new List<DataObjectErrorInfo>();
        conflictInfo = new List<ObjectChangeConflict>();

        // establish a exclusive connection for transaction
        using (SessionHandle handle = this.GetSession(this, true))
        {
            Dictionary<DataObject, object> locks = new Dictionary<DataObject, object>();
            bool isFirstPass = true;

            try
            {
                Exception updateException = null;

                Session session = (Session)handle;

                try
                {
                    int retryCount = 0;

                    List<DataObject> pendingObjs = new List<DataObject>();

                    // Each Deleted row is queued followed by its dependents, a dictionary prevents
                    // duplicates, and the queue is then reversed. Example: a deleted P with
                    // dependents C1 and C2 queues [P, C1, C2] and submits [C2, C1, P] ahead of all
                    // other tracked rows.
                    if (this.Options.AutoDeleteDependentRecords)
                    {
                        // List and sort the objects by the order of dependency (to child-first order)
                        List<DataObject> allObjs = new List<DataObject>(this.tracker.Values);

                        List<DataObject> pendingAutoDeleteObjects = new List<DataObject>();

                        Dictionary<DataObject, bool> autoDeletedObjectsDic = new Dictionary<DataObject, bool>();

                        foreach (DataObject obj in allObjs)
                        {
                            // Look for children to be auto deleted for each deleted root object
                            if (obj.State == DataObjectState.Deleted && !autoDeletedObjectsDic.ContainsKey(obj))
                            {
                                pendingAutoDeleteObjects.Add(obj);
                                autoDeletedObjectsDic[obj] = true;

                                foreach (DataObject dependent in obj.GetDependentObjects())
                                {
                                    if (!autoDeletedObjectsDic.ContainsKey(dependent))
                                    {
                                        pendingAutoDeleteObjects.Add(dependent);
                                        autoDeletedObjectsDic[dependent] = true;
                                    }
                                }
                            }
                        }

                        foreach (DataObject obj in pendingAutoDeleteObjects)
                        {
                            // Dependents the caller did not delete are flagged so that the lock
                            // pass and UpdateRow treat them as deletions. The flag is cleared on
                            // every tracked row after the passes.
                            if (obj.State != DataObjectState.Deleted)
                                obj.MarkedForAutoDelete = true;
                        }

                        // FIFO 
                        for (int i = pendingAutoDeleteObjects.Count - 1; i >= 0; i--)
                        {
                            pendingObjs.Add(pendingAutoDeleteObjects[i]);
                        }

                        // Add remaining objects
                        pendingObjs.AddRange(Daltavo.Util.Utility.RemoveElements<DataObject, DataObject>(allObjs, pendingAutoDeleteObjects, null));
                    }
                    else
                    {
                        pendingObjs.AddRange(this.tracker.Values);
                    }

                    this.LockAndDetectConflictAndUpdateRow(pendingObjs, simulateOnly, false, isFirstPass, session, locks, errorInfo, conflictInfo);


                    // A conflict found while locking skips every update pass, and the rollback
                    // below runs because conflictInfo is non-empty.
                    if (conflictInfo.Count == 0)
                    {
                        bool modified;
                        // if all locks have been acquired, proceed with update for all records.
                        do
                        {
                            // retryCount is tested before it is incremented, so at most eleven
                            // update passes run. The twelfth attempt throws
                            // TooManyUpdateCycleException, which the catch below stores as
                            // updateException.
                            if (retryCount++ > 10)
                                throw new TooManyUpdateCycleException();

                            this.LockAndDetectConflictAndUpdateRow(pendingObjs, simulateOnly, true, isFirstPass, session, locks, errorInfo, conflictInfo);

                            modified = false;

                            if (!simulateOnly && errorInfo.Count == 0 && conflictInfo.Count == 0)
                            {
                                // ------------- INTERMISSION: Transfer unknown FK-PK values to the FKs which have FKAutoTransfer defined ---
                                this.UpdateAllObjectsForeignKeys(false);

                                // Check if any object is modified, if so, schedule for another pass
                                foreach (DataObject obj in pendingObjs)
                                {
                                    // A row changed by the post-update key transfer is no longer
                                    // Unmodified. That triggers another pass over every tracked
                                    // row, in which only changed, new or deleted rows are written.
                                    modified = (obj.State != DataObjectState.Unmodified);

                                    if (modified)
                                        break;
                                }
                            }

                            isFirstPass = false;

                            if (modified)
                            {
                                pendingObjs.Clear(); // update should perform on the entire objects

                                pendingObjs.AddRange(this.tracker.Values); // but only modified rows will result
                            }

                        } while (modified);
                    }
                }
                catch (Exception ex)
                {
                    updateException = ex;

                    Logging.Error("An unexpected error has occurred while performing an update/simulation", ":", ex.Message, "\n", ex.StackTrace);
                }

                // Mark all objects as finished for deleting is marked object
                foreach (DataObject obj in this.tracker.Values)
                {
                    obj.MarkedForAutoDelete = false;
                }


                if (!simulateOnly) // simulation requires no post processing
                {
                    // hasError triggers a rollback whether or not BeginTransaction was called.
                    // Without errors, the session is committed only when no manual transaction is
                    // open.
                    bool hasError = errorInfo.Count > 0 || conflictInfo.Count > 0 || updateException != null;

                    this.LogError(errorInfo, conflictInfo);
                    if (this.IsTransactionSupported)
                    {
                        if (hasError)
                        {
                            Logging.Info("ROLLBACK changes");
                            try
                            {
                                session.Rollback();
                            }
                            catch (Exception ex)
                            {
                                Logging.Error("ROLLBACK failed", ex.Message);
                            }
                        }
                        else
                        {
                            if (!this.RootData.IsInTransaction)
                            {
                                Logging.Info("COMMIT changes");
                                try
                                {
                                    // Commit failures are logged and passed on to the caller,
                                    // so relation change lists are not cleared below.
                                    session.Commit();
                                }
                                catch (Exception ex)
                                {
                                    Logging.Error("COMMIT failed", ex.Message);
                                    throw;
                                }
                            }
                            else
                            {
                                Logging.Info("Changes not committed yet", "-", "manual transaction in progress");
                            }
                        }
                    }

                   

                    // Relation change lists are cleared only after a run with no errors, so a
                    // failed submit keeps them for the next attempt.
                    if (!hasError) // object is updated
                    {
                        foreach (DataObject obj in this.tracker.Values)
                        {
                            obj.ClearRelationChangeLists();
                        }
                    }

                    // -----------------------
                }

                // throw exception so that context (ADO.NET) gets data rows to handle identifying properties;
                // ValidateChanges passes it on as well
                if (updateException != null)
                    throw updateException;
            }
            finally
            {
                // Release locked rows
                foreach (KeyValuePair<DataObject, object> pair in locks)
                {
                    // Every lock taken is released, even when the update failed or threw. An
                    // unlock failure is only logged, so the remaining rows are still unlocked.
                    DataObject row = pair.Key;
                    Logging.Info("Unlocking row", row);
                    try
                    {
                        this.UnlockRow(row, pair.Value);
                    }
                    catch
                    {
                        Logging.Error("Fail to release lock of row", row);
                    }
                }

                Logging.Info("End submit changes");
            }
        }
    }

    void LogError(IList<DataObjectErrorInfo> failList, IList<ObjectChangeConflict> conflictList)
    {
        // Only writes to the log; the lists reach the caller unchanged.
        if (conflictList.Count > 0)
        {
            Logging.Error("Update failed as some objects have been updated.");
        }

        if (failList.Count > 0)
        {
            StringBuilder message = new StringBuilder();
            message.AppendLine("Update of the following objects failed:");
            foreach (DataObjectErrorInfo errorInfo in failList)
            {
                message.Append("Object: ");
                message.AppendLine(errorInfo.Object.ToString());
                message.AppendLine(errorInfo.Message);
            }
            Logging.Error(message.ToString());
        }
    }

    object LockRow(DataObject row)
    {
        // The ContextEvents hook is tried first; a null answer means no handler decided, and the
        // automatic server lock is used instead. Each failed attempt counts as 200 ms, with a
        // sleep before every retry except the first. Example: with a 3000 ms limit, attempt
        // sixteen raises the count to 3200 and throws, after fifteen sleeps.
        long timeElapsed = 0;
        Int64 lockTimeout = this.Options.AttemptUpdateLockingWait; // ms

        object lockInfo;
        bool lockResult;
        do
        {
            ContextEvents events = this.GetContextEvents();
            bool? eventResult = events.InvokeLockObject(row, out lockInfo);
            if (eventResult != null)
            {
                lockResult = eventResult.Value;
            }
            else
            {
                lockResult = this.AutoLockRow(row, out lockInfo);
            }

            if (!lockResult)
            {
                if (timeElapsed > 0)
                {
                    // lock failed, repeat
                    System.Threading.Thread.Sleep(200);
                }
                timeElapsed += 200;
                if (timeElapsed > lockTimeout)
                {
                    throw new AcquireUpdateLockTimeoutException(row);
                }
            }
        } while (!lockResult);

        return lockInfo;
    }

    private string[] GetAutoLockNameAndIds(DataObject row)
    {
        // The lock key is the physical file name, a fixed group name, and a title built from the
        // row: "N" plus the ID for rows with identity (e.g. N57), otherwise "A" plus
        // PrimaryKeysAsID.
        EntityName viewName = row.BaseView.Name;
      string fileName = viewName.PhysicalName;
        string lockGroupName = "LOPENNET";
        string lockTitle = row.HasIdentity ? "N" + row.ID : "A" + row.PrimaryKeysAsID;
        string[] lockIds = new string[] { fileName, lockGroupName, lockTitle };
        return lockIds;
    }

    bool AutoLockRow(DataObject row, out object lockInfo)
    {
        // lockInfo is assigned before the lock is tried, so it is set even when the attempt fails.
        // Only the return code "OK" counts as locked.
        bool lockResult = false;
        using (SessionHandle handle = this.GetSession(this, true))
        {
            Session session = (Session)handle;

            string[] lockIds = this.GetAutoLockNameAndIds(row);

            lockInfo = new AutoLockInfo(lockIds);

            string actionName, lockExpireTime, lockCompatibility;
            string returnCode = session.ApplyLock(false, lockIds[0], lockIds[1], lockIds[2], out actionName, out lockExpireTime, out lockCompatibility);

            // Log the lock name/Id combination for debug purpose
            Logging.Info("AUTO-LOCK: lock name =", lockIds[0] + ",", "ID1 =", lockIds[1] + ",", "ID2 =", lockIds[2]);
            if (returnCode == "OK")
            {
                lockResult = true;
            }
        }
        return lockResult;
    }

    bool AutoUnlockRow(DataObject row, AutoLockInfo lockInfo)
    {
        bool unlockResult = false;
        using (SessionHandle handle = this.GetSession(this, true))
        {
            Session session = (Session)handle;

            string[] lockIds = lockInfo.LockIds;
            string returnCode = session.ReleaseLock(lockIds[0], lockIds[1], lockIds[2]);

            if (returnCode == "OK")
            {
                unlockResult = true;
            }
        }
        return unlockResult;
    }

    void UnlockRow(DataObject row, object lockInfo)
    {
      // An AutoLockInfo means AutoLockRow took the lock. Any other token came from the event
      // handler and is handed back to it.
      if (lockInfo is AutoLockInfo)
      {
        this.AutoUnlockRow(row, (AutoLockInfo)lockInfo);
      }
      else
      {
        ContextEvents events = this.GetContextEvents();
        events.InvokeUnlockObject(row, lockInfo);
      }
    }

    bool DetectUpdateConflict(DataObject row, IList<ObjectChangeConflict> conflictInfo)
    {
        // This function returns true if NO CONFLICT. The semantics of return value is the opposite of the function name's semantics.

        bool ret = true;

        View view = row.BaseView;
        ViewTemplate viewTemplate = row.BaseViewTemplate;

        IDictionary<Field, object> conflictingFields = null;

        // ----Minimize data retrieval size, retrieve only the fields which are available in the client

        var fields = new List<Field>();
        foreach (var field in row.RetrievedFields)
        {
            var accept = true;
            if (field.FieldType == FieldType.Blob || field.FieldType == FieldType.Clob)
            {
                // known issue: do not perform conflict check for blob and clob fields
                accept = false;
            }
            else
            {
                Column column = viewTemplate.GetColumn(field,this);
                accept = column.IsReadable && column.IsWritable && !column.NoConflictDetection;
            }
            if (accept)
                fields.Add(field);
        }

        conflictingFields = view.Fetch(row, fields);

        
           

        List<MemberChangeConflict> changedMemberList = new List<MemberChangeConflict>();
        if (conflictingFields != null)
        {
            foreach (KeyValuePair<Field, object> pair in conflictingFields)
            {
                Field field = pair.Key;
                object retrievedValue = pair.Value;

                bool proceedCheck = true;
                if (this.Options.UpdateModifiedColumnsOnly)
                {
                    bool rowIsModified = row.IsFieldModified(field);
                    proceedCheck = rowIsModified;
                }

                bool hasConflict = false;
                if (proceedCheck)
                    hasConflict = row.IsFieldValueConflicted(field, retrievedValue);

                if (hasConflict)
                {
                    // something has been changed

                    ViewTemplate vt = row.BaseViewTemplate;

                    Column column = vt.GetColumn(field, this);

                    changedMemberList.Add(new MemberChangeConflict(row, column, retrievedValue));
                }
            }
        }
        if (conflictingFields == null || changedMemberList.Count > 0)
        {
            ObjectChangeConflict occ = new ObjectChangeConflict(row, changedMemberList);
            conflictInfo.Add(occ);
            ret = false;
        }

        return ret;
    }

    bool UpdateRow(DataObject row, Session session, bool simulateOnly, IList<DataObjectErrorInfo> failInfo, IList<ObjectChangeConflict> conflictInfo, bool isFirstPass)
    {
        // The row's state picks one operation: delete when Deleted or marked for auto-delete,
        // insert when New, update when Modified or, with UpdateModifiedColumnsOnly off,
        // Unmodified. Field conversion failures are collected per field and stop the operation;
        // otherwise a return code other than OK becomes a DataObjectErrorInfo. Returns false when
        // an error was recorded.
        bool ret = true;

        View view = row.BaseView;
        ViewTemplate viewTemplate = row.BaseViewTemplate;


        File physicalFile = view.GetDaltavoFile(session);

        ICollection<LorvaVel.Field> lastUpdateFields = null;
        var validationResult = new Dictionary<Field, BasicValidationError>();

        if (ret)
        {
            bool attempted = false;
            bool successful = false;
            bool modifyTrackingContextState = false;
            if (row.State == DataObjectState.Deleted || row.MarkedForAutoDelete)
            {
                // The auto-delete flag is cleared as soon as the delete is attempted, so a later
                // pass does not delete the row again.
                row.MarkedForAutoDelete = false;
                if (simulateOnly)
                    Logging.Info("Simulating DELETE of", row);
                else
                    Logging.Info("Attempting DELETE of", row);

                attempted = true;

                // Rows with identity are deleted by record ID. Otherwise the original primary key
                // values, not the edited ones, select the row.
                if (viewTemplate.UseRowIdentity(this))
                {
                    physicalFile.Delete(row.ID, simulateOnly);
                }
                else
                {
                    LorvaVel.Field[] deleteKeyValues = view.GetDataObjectPrimaryKeyOriginalValuesAsDaltavoFields(row, session);
                    // retrieve the primary fields to construct criteria
                    physicalFile.Delete(deleteKeyValues, "", true, simulateOnly);
                }

                bool deletionSuccessful = Successful(physicalFile);

                if (deletionSuccessful)
                {
                    Logging.Info("DELETE was successful");
                }
                else
                {
                    Logging.Error("DELETE failed");
                }

                if (!simulateOnly)
                {
                    if (deletionSuccessful)
                    {
                        // Removed from tracker
                        row.TrackingContextState = DataObjectState.New;
                        // Detach removes the row from the tracker and clears its owner. Later
                        // passes and the tracking re-key below therefore skip it.
                        this.Detach(row);
                    }
                }

            }
            else if (row.State == DataObjectState.New)
            {
                if (simulateOnly)
                    Logging.Info("Simulating INSERT of", row);
                else
                    Logging.Info("Attempting INSERT of", row);

                List<LorvaVel.Field> daltavoFields = new List<LorvaVel.Field>();

                foreach (Column column in viewTemplate.GetAllColumns(this))
                {
                    if (column.IsWritable)
                    {
                        Field field = column.Field;

                        object value = row.GetValue(field);

                        // Only writable columns with a non-null value are sent; every other column
                        // is left out of the insert.
                        if (value != null) // only transfer assigned fields
                        {
                            try
                            {
                                LorvaVel.Field daltavoFieldValue = field.ToDaltavoTableField(physicalFile, session, value, this.Options.PerformBasicDataValidation);
                                daltavoFields.Add(daltavoFieldValue);
                            }
                            catch (Field.FieldValidationFailException ex)
                            {
                                validationResult[field] = ex.Reason;
                                ret = false;
                            }
                        }
                    }
                }

                if (ret)
                {
                    attempted = true;
                    long insertedId = physicalFile.Insert(daltavoFields.ToArray(), true, simulateOnly);

                    // We assume that either the field value has been transfered to request string or key information is returned back from the server, otherwise the row can't be assigned as we cannot rebuild the customer PK from iSeries server.

                    lastUpdateFields = daltavoFields;

                    bool insertionSuccessful = Successful(physicalFile);

                    if (insertionSuccessful)
                    {
                        Logging.Info("INSERT was successful");
                    }
                    else
                    {
                        Logging.Error("INSERT failed");
                    }

                    if (!simulateOnly)
                    {
                        if (insertionSuccessful)
                        {
                            // The server-assigned ID is kept only when the template uses row
                            // identity. Otherwise the row is marked as having no identity and is
                            // keyed by its primary key values.
                            if (viewTemplate.UseRowIdentity(this))
                            {
                                row.ID = insertedId;
                            }
                            else
                            {
                                row.HasIdentity = false;
                            }
                            row.TrackingContextState = DataObjectState.Unmodified;
                            successful = true;
                            modifyTrackingContextState = true;
                        }
                    }
                }

            }
            else if (row.State == DataObjectState.Modified || (row.State == DataObjectState.Unmodified && !this.Options.UpdateModifiedColumnsOnly))
            {
                if (simulateOnly)
                    Logging.Info("Simulating UPDATE of", row);
                else
                    Logging.Info("Attempting UPDATE of", row);
                if (ret)
                {
                    List<LorvaVel.Field> daltavoFields = new List<LorvaVel.Field>();

                    Field[] fields;

                    // Partial updates send ModifiedFields. With UpdateModifiedColumnsOnly off, the
                    // first pass sends every available field and later passes send only fields
                    // changed since then.
                    if (this.Options.UpdateModifiedColumnsOnly || !isFirstPass)
                        // update modified only (secondary execution may add additional modified fields)
                        fields = row.ModifiedFields;
                    else
                        // if secondary execution is omitted because no implicit update was performed in its first execution, apply
                        // implied modifications to fields too so that default behaviour to filling all fields are maintained.
                        fields = row.AvailableFields;
                    foreach (Field field in fields)
                    {
                        Column column = viewTemplate.GetColumn(field, this);

                        if (column.IsWritable)
                        {
                            object value = row.GetValue(field);

                            try
                            {
                                LorvaVel.Field daltavoFieldValue = field.ToDaltavoTableField(physicalFile, session, value, this.Options.PerformBasicDataValidation);
                                daltavoFields.Add(daltavoFieldValue);
                            }
                            catch (Field.FieldValidationFailException ex)
                            {
                                validationResult[field] = ex.Reason;
                                ret = false;
                            }
                        }
                    }

                    if (ret)
                    {
                        attempted = true;
                        if (viewTemplate.UseRowIdentity(this))
                        {
                            physicalFile.Update(daltavoFields.ToArray(), row.ID, simulateOnly);
                        }
                        else
                        {
                            // Pass the original PK values to the WHERE clause
                            LorvaVel.Field[] updateKeyValues = view.GetDataObjectPrimaryKeyOriginalValuesAsDaltavoFields(row, session);

                            // retrieve the primary fields to construct criteria
                            physicalFile.Update(daltavoFields.ToArray(), updateKeyValues, true, simulateOnly);
                        }

                        lastUpdateFields = daltavoFields;

                        bool updateSuccessful = Successful(physicalFile);

                        if (updateSuccessful)
                        {
                            Logging.Info("UPDATE was successful");
                        }
                        else
                        {
                            Logging.Error("UPDATE failed");
                        }

                        if (!simulateOnly)
                        {
                            if (updateSuccessful)
                            {
                                row.TrackingContextState = DataObjectState.Unmodified;
                                successful = true;
                                modifyTrackingContextState = true;
                            }
                        }
                    }
                }
            }

            if (validationResult.Count > 0)
            {
                ret = false;
                DataObjectErrorInfo errorInfo = new DataObjectErrorInfo(row, validationResult);
                failInfo.Add(errorInfo);
            }
            else
            {
                if (attempted && !this.Successful(physicalFile))
                {

                    if (!simulateOnly || physicalFile.ReturnCode != "NR") // Ignore errors caused by simulating operation on incomplete primary key object
                    {
                        ret = false;
                        DataObjectErrorInfo errorInfo = new DataObjectErrorInfo(physicalFile.ReturnCode, row, physicalFile.Messages, lastUpdateFields);
                        failInfo.Add(errorInfo);
                    }
                }
            }

            // An insert or update can change the row's identity, for example through a new ID or
            // changed key values, so the tracker entry is moved. A row whose new identity is Empty
            // is left out of the tracker.
            if (modifyTrackingContextState)
            {
                // modifies tracked context's key if changed
                TrackingIdentity newTrackingIdentity = row.GenerateTrackingIdentity();
                if (newTrackingIdentity != row.TrackingID)
                {
                    this.tracker.Remove(row.TrackingID);
                    row.TrackingID = newTrackingIdentity;
                    if (newTrackingIdentity != TrackingIdentity.Empty)
                        this.tracker[newTrackingIdentity] = row;
                }
            }

            if (successful)
            {
                // Refetch fileds from database
                if (this.Options.UpdateLocalValuesAfterSubmitChanges)
                {
                    // A null field list fetches the whole row. The values are written with true as
                    // the third argument, unlike the false used for defaults and key transfer.
                    var refetchedValues = view.Fetch(row, null);
                    if (refetchedValues != null)
                    {
                        foreach (KeyValuePair<Field, object> fieldValue in refetchedValues)
                        {
                            row.SetValue(fieldValue.Key, fieldValue.Value, true);
                        }
                    }
                }
            }
        }

        return ret;
    }
    #endregion

    #region Update multiple rows
    protected internal void UpdateMultiple<T>(View view, IEnumerable<Column<T>> columns, object[] keyValues, object deleteCond, T row, bool delete) where T : DataObject
    {
        // Bulk update or delete on the view's physical file, outside the tracker. keyValues pair
        // with KeyFields by position to build the where list, and for an update the columns supply
        // SET values read from row. deleteCond may be a BooleanExpression<T> or a string; anything
        // else means an empty clause, and updates ignore it. ThrowOnFail checks the result before
        // any commit.
        using (SessionHandle handle = this.GetSession(this, true))
        {
            Session session = (Session)handle;

            File physicalFile = view.GetDaltavoFile(session);

            List<LorvaVel.Field> setList = new List<LorvaVel.Field>();
            if (columns != null)
            {
                foreach (Column column in columns)
                {
                    Field field = column.Field;
                    object value = row.GetValue(field);
                    LorvaVel.Field sl = field.ToDaltavoTableField(physicalFile, session, value);
                    setList.Add(sl);
                }
            }

            List<LorvaVel.Field> whereList = new List<LorvaVel.Field>();
            if (keyValues != null)
            {
                Field[] pkFields = view.Template.KeyFields;
                for (int i = 0; i < keyValues.Length; i++)
                {
                    Field pkField = pkFields[i];
                    object pkValue = keyValues[i];
                    LorvaVel.Field wl = pkField.ToDaltavoTableField(physicalFile, session, pkValue);
                    whereList.Add(wl);
                }
            }

            if (delete)
            {
                string whereClause = "";
                if (deleteCond is BooleanExpression<T>)
                {
                    whereClause = ((BooleanExpression<T>)deleteCond).GetString();
                }
                else if (deleteCond is string)
                {
                    whereClause = (string)deleteCond;
                }

                try
                {

                    physicalFile.Delete(whereList.ToArray(), whereClause, false, false);
                }
                catch (WhereClauseException wce)
                {
                    // Where-clause errors from the file layer are rethrown as
                    // WhereClauseSyntaxErrorException with the same message.
                    throw new WhereClauseSyntaxErrorException(wce.Message);
                }
            }
            else
            {
                physicalFile.Update(setList.ToArray(), whereList.ToArray(), false, false);
            }

            ExceptionHelper.ThrowOnFail(physicalFile, typeof(DataUpdateException));

            if (this.IsTransactionSupported)
            {
                if (!this.RootData.IsInTransaction)
                {
                    Logging.Info("COMMIT changes");
                    try
                    {
                        session.Commit();
                    }
                    catch (Exception ex)
                    {
                        Logging.Error("COMMIT failed", ex.Message);
                        throw;
                    }
                }
                else
                {
                    Logging.Info("Changes not committed yet", "-", "manual transaction in progress");
                }
            }
        }
    }
    #endregion

    bool Successful(File file)
    {
        // Only the return code "OK" counts as success for inserts, updates and deletes.
        return file.ReturnCode == "OK";
    }

    #region IDisposable Members
    /// <summary>
    /// Disposes the context and all objects it manages. The context and all objects will not be usable after calling Dispose().
    /// </summary>
    public void Dispose()
    {
        // A child only drops its tracker and leaves the root's session open; a root also
        // disconnects. Afterwards tracking is off, so SubmitChanges throws
        // InvalidOperationException.
        this.VerifyThread();
        if (this.IsRootContext)
        {
            this.Disconnect();
        }
        this.tracker = null;
    }
    #endregion

    #region Internal Methods

    internal SessionHandle GetSession(object requester, bool requireConnected)
    {
        // With no session, requireConnected true throws NotConnectedException. false acquires a
        // temporary session and stores it in RootData, so IsConnected then reports on that
        // session. The handle returned is the shared session itself, and every caller in this
        // class asks for a connected one.
        if (this.RootData.Session == null)
        {
          if (requireConnected)
            throw new NotConnectedException();

          this.RootData.Session = ConnectionPool.Current.AcquireTemporary(this);
        }

        return this.RootData.Session;
    }

    void StartTracking(DataObject row)
    {
        // New rows get a temporary ID from nextTemporaryID, and existing rows use their generated
        // identity. An Empty identity is not tracked. A retrieved row with its own identity is
        // refused when the options require primary keys. Adding a duplicate identity makes
        // Dictionary.Add throw ArgumentException.
        if (this.ObjectTrackingEnabled)
        {
            if (row.TrackingID != TrackingIdentity.Empty)
                throw new InvalidOperationException(Res.Text("The object is already attached to a context. You have to detach from the context first."));

            TrackingIdentity newTrackingId;
            if (row.IsNew)
            {
                newTrackingId = new TrackingIdentity(this.nextTemporaryID++);
            }
            else
            {
                newTrackingId = row.GenerateTrackingIdentity();
            }

            if (newTrackingId != TrackingIdentity.Empty)
            {
                if (!row.IsNew && row.HasIdentity && this.Options.RowIdentityType == RowIdentityType.AlwaysUsePrimaryKey)
                {
                    throw new ObjectContextMismatchedIdentitySystemException();
                }

                row.TrackingID = newTrackingId;
                
                this.tracker.Add(newTrackingId, row);
            }
        }
    }

    void StopTracking(DataObject row)
    {
        // The TrackingID is reset to Empty so the row can be attached again. With tracking off,
        // the row is left as it is.
        if (this.tracker != null)
        {
            this.tracker.Remove(row.TrackingID);
            row.TrackingID = TrackingIdentity.Empty;
        }
    }
    #endregion

    /// <summary>
    /// Token returned by AutoLockRow. UnlockRow recognises it by its type and passes LockIds back
    /// to ReleaseLock.
    /// </summary>
    private class AutoLockInfo
    {
        public readonly string[] LockIds;
        public AutoLockInfo(string [] lockIds)
        {
            this.LockIds = lockIds;
        }
    }
  }
}
