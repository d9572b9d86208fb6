/*
 * Base class for a data context that tracks loaded data objects, reaches the back end through one
 * shared session, and writes tracked changes back to it. A root context owns a RootContextData
 * holding the connection settings, session, transaction flag, system-variable cache and owning
 * thread id; snapshots built from a root reach it through RootData and copy its options. Loaded
 * rows are kept in the tracker dictionary keyed by TrackingIdentity, and Attach, GetRow, UpdateRow
 * and StartTracking keep that map in step with each row's TrackingID. SubmitChanges moves foreign
 * keys, locks rows, checks for conflicts, and repeats delete, insert and update walks until no row
 * is dirty, then commits or rolls back. The Serialize and Deserialize pairs save and restore state
 * as Base64-encoded binary.
 */
using System;
using System.Security.Permissions;
using System.IO;
using System.Collections.Generic;
using System.Data;
using LorvaVel;
using System.Text;
using Daltavo.Util;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// Represents a database context of a Daltavo database.
    /// </summary>
    public abstract class Context : IDisposable, ContextOptions
    {
        /// <summary>
        /// Written as the first Int32 of every serialized stream by BeginSerialization and read
        /// back first by VerifySerializerVersion, so the writer and the reader must stay in step
        /// with each other.
        /// </summary>
        const int serializerVersion = 1;


        // for change tracking
        Dictionary<TrackingIdentity, DataObject> tracker; // collection of all loaded unmarked objects

        /// <summary>
        /// Stays null until the ObjectReferenceStore property is first read; Serialize writes a
        /// null store as an absent list, and Deserialize restores an absent list as null again.
        /// </summary>
        ObjectReferenceStore objectReferenceStore;

        /// <summary>
        /// Per-context data set, built on first access through the DataSet property by the abstract
        /// CreateDataSet; HasDataSet tests it without creating it.
        /// </summary>
        DataSet dataSet;
        /// <summary>
        /// Has no initializer, so it defaults to false; when true, the private SubmitChanges widens
        /// each deleted object to its dependents and deletes those first.
        /// </summary>
        bool autoDeleteDependentRecords;

        // A context instance is either the root context or a snapshot of the root context
        // There is only one root context
        // A snapshot shares various objects with the root context, to make things easier
        // A context instance must be either a root context or a snapshot
        readonly Context rootContext;
        // rootData contains stuff that would be shared by the root context
        // and all its snapshots.
        readonly RootContextData rootData;

        /// <summary>
        /// Source of temporary tracking ids for new rows in StartTracking. It starts at 1, Clear
        /// resets it to 1, and Serialize/Deserialize save and restore it so numbering continues
        /// from where the saved context stopped.
        /// </summary>
        long nextTemporaryID = 1;
        /// <summary>
        /// Defaults for the ContextOptions members below; a snapshot overwrites most of them from
        /// its root in the constructor, and Deserialize overwrites the serialized ones.
        /// </summary>
        RowIdentityType rowIdentityType = RowIdentityType.UseRelativeRecordNumberWhenAvailable;
        bool updateLocalValuesAfterSubmitChanges = true;
        DataSourceType dataSource = DataSourceType.Database;
        bool performBasicDataValidation = true;
        bool performServerValidation = true;
        bool checkUpdateConflicts = true;
        bool updateModifiedColumnsOnly = true;
        bool listAutoLoadEnabled = true;
        /// <summary>
        /// Lock wait budget for LockRow. Each failed attempt adds 200 to a running total, matching
        /// Thread.Sleep(200) milliseconds, and the lock times out once that total passes this
        /// value.
        /// </summary>
        int attemptLockingWait = 3000;
        bool lockRowBeforeUpdate = true;

        /// <summary>
        /// The abstract members are supplied by the derived context class. The root branch of the
        /// constructor calls CreateConnectionSettings and CreateCultureSpecific, so those overrides
        /// run before the derived constructor body does.
        /// </summary>
        protected abstract Field GetField( string name );
        protected abstract ContextConnectionSettings CreateConnectionSettings();
        protected internal abstract View[] GetAllViews();
        protected internal abstract Lang GetLanguage( int language );
        protected internal abstract Type GetTypeFromCode( long code );
        protected internal abstract long GetCodeFromType( Type type );
        protected internal abstract object CreateObjectFromCode( long code );
        protected abstract CultureSpecific CreateCultureSpecific();
        protected abstract DataSet CreateDataSet();
        protected abstract ContextEvents GetContextEvents();
        protected internal abstract string GetModelVersion();

        /// <summary>
        /// Settings and services live in RootContextData, so a snapshot reads the same instances as
        /// its root.
        /// </summary>
        internal ContextConnectionSettings Properties
        {
            get { return RootData.Properties; }
        }

        public DaltavoServices Services
        {
            get { return RootData.DaltavoServices; }
        }

        public bool IsConnectedToIbmSystem
        {
            get
            {
                // Needs a live session: GetSession with requireConnected true throws
                // NotConnectedException instead of opening a temporary one.
                using ( SessionHandle handle = GetSession( this, true ))
                {
                    return handle.IsConnectedToIbmSystem;
                }
            }
        }

        public IbmServices Ibm
        {
            get { return RootData.IbmServices; }
        }

        /// <summary>
        /// Constant true, so the transaction checks and the commit/rollback branches in
        /// SubmitChanges and UpdateMultiple always run.
        /// </summary>
        internal bool IsTransactionSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Explicit interface implementation: these settings can only be reached through the
        /// Options property, which returns this same instance.
        /// </summary>
        RowIdentityType ContextOptions.RowIdentityType
        {
            get { return rowIdentityType; }
            set
            {
                // Tracking ids are generated under the chosen identity scheme, so the scheme may
                // only change while nothing is tracked. With tracking off the tracker is null, and
                // the scheme can always change.
                if ( tracker != null && tracker.Count > 0 )
                {
                    throw new ChangeIdentityTypeFailException();
                }
                rowIdentityType = value;
            }
        }

        bool ContextOptions.UpdateLocalValuesAfterSubmitChanges
        {
            get { return updateLocalValuesAfterSubmitChanges; }
            set { updateLocalValuesAfterSubmitChanges = value; }
        }

        /// <summary>
        /// Returns the context itself as ContextOptions, so setting a value here writes straight to
        /// this instance's fields; a snapshot's changes never reach its root.
        /// </summary>
        public ContextOptions Options
        {
            get { return this; }
        }

        bool ContextOptions.PerformBasicDataValidation
        {
            get { return performBasicDataValidation; }
            set { performBasicDataValidation = value; }
        }

        bool ContextOptions.PerformServerValidationOnSubmitChanges
        {
            get { return performServerValidation; }
            set { performServerValidation = value; }
        }

        bool ContextOptions.CheckUpdateConflicts
        {
            get { return checkUpdateConflicts; }
            set { checkUpdateConflicts = value; }
        }

        bool ContextOptions.UpdateModifiedColumnsOnly
        {
            get { return updateModifiedColumnsOnly; }
            set { updateModifiedColumnsOnly = value; }
        }

        DataSourceType ContextOptions.DataSource
        {
            get { return dataSource; }
            set { dataSource = value; }
        }

        int ContextOptions.AttemptUpdateLockingWait
        {
            get { return attemptLockingWait; }
            set { attemptLockingWait = value; }
        }

        bool ContextOptions.LockRowBeforeUpdate
        {
            get { return lockRowBeforeUpdate; }
            set { lockRowBeforeUpdate = value; }
        }

        bool ContextOptions.AutoDeleteDependentRecords
        {
            get { return autoDeleteDependentRecords; }
            set { autoDeleteDependentRecords = value; }
        }

        bool ContextOptions.ListAutoLoadEnabled
        {
            get { return listAutoLoadEnabled; }
            set { listAutoLoadEnabled = value; }
        }

        internal bool IsDb
        {
            // True only for DataSourceType.Database; SubmitChanges and ValidateChanges refuse
            // every other source through VerifyIsDatabase.
            get { return Options.DataSource == DataSourceType.Database; }
        }

        internal bool IsInitialized
        {
            // Every constructor path sets one of the two fields, so after construction this is
            // true; RootData relies on that when it falls back to rootContext.
            get { return rootContext != null || rootData != null; }
        }

        public bool IsConnected
        {
            get
            {
                // Never opens a session: the result is false when no session has been acquired or
                // when the stored session reports it is not connected.
                bool connected = false;
                if ( IsInitialized )
                {
                    connected = RootData.Session != null && RootData.Session.IsConnected;
                }
                return connected;
            }
        }

        public ObjectReferenceStore ObjectReferenceStore
        {
            get
            {
                // Created on first read, so callers always get a store; Serialize only writes
                // entries once it exists.
                if ( objectReferenceStore == null )
                {
                    objectReferenceStore = new ObjectReferenceStore();
                }
                return objectReferenceStore;
            }
        }

        internal RootContextData RootData
        {
            get
            {
                // A snapshot has no rootData of its own and asks the context it was built from,
                // recursing until a root answers; for a snapshot of a snapshot that takes more
                // than one step.
                if ( rootData == null )
                {
                    return rootContext.RootData;
                }
                return rootData;
            }
        }

        internal CultureSpecific Localized
        {
            get { return RootData.CultureSpecific; }
        }

        internal DataSet DataSet
        {
            get
            {
                // Built once by the derived class on first read; Deserialize may later replace it
                // with the restored set and point that set at this context.
                if ( dataSet == null )
                {
                    dataSet = CreateDataSet();
                }
                return dataSet;
            }
        }

        internal bool HasDataSet
        {
            get { return dataSet != null; }
        }

        internal bool ObjectTrackingEnabled
        {
            get { return tracker != null; }
            set
            {
                // Turning tracking on creates an empty tracker; turning it off drops the whole map
                // and every entry in it, while the rows keep whatever TrackingID they already
                // carried.
                if ( tracker == null && value )
                {
                    tracker = new Dictionary<TrackingIdentity, DataObject>();
                }
                else if ( tracker != null && !value )
                {
                    tracker = null;
                }
            }
        }

        public Context( Context context, bool objectTrackingEnabled )
        {
            // Passing a context makes a snapshot: it points at that context, shares its
            // RootContextData, and copies its options except LockRowBeforeUpdate and
            // UpdateLocalValuesAfterSubmitChanges, which keep their field defaults. Passing null
            // builds a root with fresh settings, localized data and services.
            if ( context != null ) // if the context is a snapshot
            {
                rootContext = context;
                this.rowIdentityType = context.rowIdentityType;
                this.dataSource = context.dataSource;
                this.performBasicDataValidation = context.performBasicDataValidation;
                this.performServerValidation = context.performServerValidation;
                this.checkUpdateConflicts = context.checkUpdateConflicts;
                this.updateModifiedColumnsOnly = context.updateModifiedColumnsOnly;
                this.listAutoLoadEnabled = context.listAutoLoadEnabled;
                this.attemptLockingWait = context.attemptLockingWait;
                this.autoDeleteDependentRecords = context.autoDeleteDependentRecords;
            }
            else // no context provided, so we are creating a root context
            {
                // build connection and other context settings
                ContextConnectionSettings properties = CreateConnectionSettings();

                // set language
                int language = GetDefaultLanguage();
                // GetDefaultLanguage returns -1 unless it is overridden, and any negative value
                // leaves the language number from CreateConnectionSettings untouched.
                if ( language >= 0 )
                {
                    properties.LanguageNo = language;
                }

                // create composite services
                CultureSpecific localizedData = CreateCultureSpecific();
                // The service objects receive this root context when they are constructed.
                DaltavoServices services = new DaltavoServices( this );
                IbmServices ibm = new IbmServices( this );
                rootData = new RootContextData( properties, localizedData, services, ibm );
            }

            // Runs after rootData exists for a root, because VerifyThread compares the current
            // managed thread id with RootData.ThreadId; a snapshot built on another thread throws
            // CrossThreadException.
            VerifyThread();

            // Tracking is chosen per instance, so a snapshot may track objects while its root does
            // not, or the reverse.
            if ( objectTrackingEnabled )
            {
                // track all loaded unmarked objects in a list
                tracker = new Dictionary<TrackingIdentity, DataObject>();
            }
        }
        /// <summary>
        /// Per-context caches filled by GetEntity and GetEntityGroup, holding one instance per
        /// requested type.
        /// </summary>
        readonly Dictionary<Type, Entity> entityDictionary     = new Dictionary<Type, Entity>();
        readonly Dictionary<Type, EntityGroup> groupDictionary = new Dictionary<Type, EntityGroup>();

        /// <summary>
        /// Establishes a connection to the database base on information provided via the context.
        /// </summary>
        public void Connect( String server, int portNumber, string partition, string userName, string password )
        {
            // Connection settings belong to the root only; any Connect overload called on a
            // snapshot throws NotRootContextException before anything is changed.
            VerifyRootContext();

            ContextConnectionSettings properties = Properties;
            properties.Server = server;
            properties.PortNumber = portNumber;
            properties.Partition = partition;
            properties.UserName = userName;
            // The password is never stored in the settings; it goes straight to the connection
            // pool in Connect(string).
            Connect( password );
        }

        /// <summary>
        /// Establishes a connection to the database base on information provided via the context.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>        
        public void Connect( string userName, string password )
        {
            VerifyRootContext();
            Properties.UserName = userName;

            Connect( password );
        }
        /// <summary>
        /// Final step of every Connect overload: the settings already in Properties plus this
        /// password go to ConnectionPool.Current.Acquire, and the resulting session is stored in
        /// RootContextData, where snapshots find it too.
        /// </summary>
        public void Connect( string password )
        {
            VerifyRootContext();
            Logger.Logging.Info( "Start Connect" );
            if ( IsConnected )
            {
                throw new AlreadyConnectedException();
            }

            // A session can still be stored while IsConnected is false; it is released to the pool
            // and cleared first, so the root holds at most one session at a time.
            if ( rootData.Session != null ) // there could be left over from a lost connection
            {
                ConnectionPool.Current.Release( rootData.Session );
                rootData.Session = null;
            }
            rootData.Session = ConnectionPool.Current.Acquire( this, password );
            Logger.Logging.Info( "End Connect" );
        }

        /// <summary>
        /// Disconnects from the database.
        /// Call this method to terminate a Daltavo IBMi session.
        /// </summary>
        public void Disconnect()
        {
            VerifyRootContext();
            // Does nothing when no session is stored, so calling it twice or before Connect leaves
            // state unchanged.
            if ( RootData != null && RootData.Session != null )
            {
                ConnectionPool.Current.Release( RootData.Session );
                RootData.Session = null; // not using it
            }
        }

        void VerifyRootContext()
        {
            // Being a root is decided by owning rootData, not by rootContext being null.
            if ( rootData == null )
            {
                throw new NotRootContextException();
            }
        }

        bool IsRootContext
        {
            get { return rootData != null; }
        }

        internal void VerifyNotConnected()
        {
            if ( IsConnected )
            {
                throw new InvalidOperationWhileConnectedException();
            }
        }

        /// <summary>
        /// Attaches a data object to this context.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <exception cref="InvalidOperationException">Thrown when the data object already belongs to another context.</exception>
        public void Attach( IRowObject dataObject )
        {
            // Inputs that are not DataObject instances, including null, are ignored without error
            // by this method and the other IRowObject methods below.
            DataObject obj = dataObject as DataObject;
            if(obj != null)
            {
                if ( obj.Context != null )
                {
                    throw new InvalidOperationException( Res.Text( "Object belongs to another context. Detach first." ));
                }

                // An id left over from an earlier context would make StartTracking throw, so it is
                // cleared before the object is tracked here.
                if ( obj.TrackingID != TrackingIdentity.Empty )
                {
                    // it contains an ID, but we reuse the object
                    // so the object shouldn't have an ID anyway
                    obj.TrackingID = TrackingIdentity.Empty;
                }

                // change its context
                obj.Context = this;

                // With tracking off this only sets the context. With tracking on, a new object
                // gets a temporary id and a stored one gets an id built from its identity;
                // tracker.Add throws ArgumentException if another object already holds that id.
                StartTracking( obj );
            }
        }

        /// <summary>
        /// Detaches a data object from this context.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <exception cref="InvalidOperationException">Thrown when the data object does not belong to this context.</exception>
        public void Detach( IRowObject dataObject )
        {
            DataObject obj = dataObject as DataObject;
            if ( obj != null )
            {
                if ( obj.Context != this )
                {
                    throw new InvalidOperationException( Res.Text( "Object does not belong to this context." ));
                }
                // The context is cleared before tracking stops; StopTracking removes the entry
                // under the row's current TrackingID and resets it to Empty.
                obj.Context = null;

                // it's no longer associated with the context
                obj.ClearRelationChangeLists();

                StopTracking( obj );
            }
        }

        /// <summary>
        /// Marks a data object as deleted.
        /// Once an data object is marked as deleted, it can not be edited.
        /// An data object marked as deleted is deleted from the database when the SubmitChanges method is called.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <exception cref="InvalidOperationException">Thrown when the data object does not belong to this context.</exception>
        public void Delete( IRowObject dataObject )
        {
            DataObject obj = dataObject as DataObject;
            if ( obj != null )
            {
                if ( obj.Context != this )
                {
                    throw new InvalidOperationException( Res.Text( "Object does not belong to this context." ));
                }
                // Only the state changes here; the row stays tracked, and the next SubmitChanges
                // deletes it from the database and then detaches it.
                obj.TrackingContextState = DataObjectState.Deleted;
            }
        }

        /// <summary>
        /// Cancel deletion for a deleted object.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        public void CancelDelete( IRowObject dataObject )
        {
            DataObject obj = dataObject as DataObject;
            if ( obj != null )
            {
                if ( obj.Context != this )
                {
                    throw new InvalidOperationException( Res.Text( "Object does not belong to this context." ));
                }
                // Always sets Unmodified, whatever state the object had before Delete was called.
                obj.TrackingContextState = DataObjectState.Unmodified;
            }
        }

        /// <summary>
        /// Gets the state of a data object.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <returns>A value which indicates the state of the data object.</returns>
        public DataObjectState GetObjectState( IRowObject dataObject )
        {
            // Inputs that are not DataObject instances report Unmodified instead of failing.
            DataObjectState state = DataObjectState.Unmodified;
            DataObject obj = dataObject as DataObject;
            if ( obj != null )
            {
                state = obj.State;
            }
            return state;
        }
        
        void VerifyTransactionSupport()
        {
            if ( !IsTransactionSupported )
            {
                throw new TransactionNotSupportedException();
            }
        }

        void VerifyInTransaction( bool yes )
        {
            // With yes true an open transaction is required, otherwise NotInTransactionException;
            // with yes false none may be open, otherwise AlreadyInTransactionException.
            if ( yes && !RootData.IsInTransaction )
            {
                throw new NotInTransactionException();
            }
            if ( !yes && RootData.IsInTransaction )
            {
                throw new AlreadyInTransactionException();
            }
        }

        /// <summary>
        /// Start a database transaction.
        /// </summary>
        public void BeginTransaction()
        {
            VerifyTransactionSupport();
            VerifyInTransaction( false );
            // Only the flag is set; nothing reaches the session here. The flag keeps SubmitChanges
            // and UpdateMultiple from committing, so their work waits for CommitTransaction or
            // RollbackTransaction.
            RootData.IsInTransaction = true;
        }

        /// <summary>
        /// Commits all of the changes to the database.
        /// </summary>
        public void CommitTransaction()
        {
            VerifyTransactionSupport();
            VerifyInTransaction( true );

            using ( SessionHandle handle = GetSession( this, true ))
            {
                Session session = (Session)handle;
                // If Commit throws, the flag below is not reset and the context still counts as
                // inside a transaction.
                session.Commit();
            }
            RootData.IsInTransaction = false;
        }

        /// <summary>
        /// Rolls back all changes made to the database.
        /// </summary>
        public void RollbackTransaction()
        {
            VerifyTransactionSupport();
            VerifyInTransaction( true );

            using ( SessionHandle handle = GetSession( this, true ))
            {
                Session session = (Session)handle;
                // As with commit, a throwing Rollback leaves the transaction flag set.
                session.Rollback();
            }
            RootData.IsInTransaction = false;
        }


        /// <summary>
        /// Removes all data objects referenced by this context.
        /// </summary>
        public void Clear()
        {
            if ( tracker != null )
            {
                // Only the tracking map is emptied; rows keep their TrackingID and Context, and
                // the data set and reference store stay as they are.
                tracker.Clear();
            }
            nextTemporaryID = 1;
        }

        /// <summary>
        /// Retrieve data object from the context's tracking dictionary.
        /// </summary>
        /// <param name="trackingId">The data objects tracking id.</param>
        /// <returns>The tracked data object, or null if it is not tracked.</returns>
        internal DataObject GetTrackedObject( TrackingIdentity trackingId )
        {
            DataObject ret;
            // Tracking must be on; with tracker null this call throws NullReferenceException. A
            // miss returns null.
            if ( !tracker.TryGetValue( trackingId, out ret ))
            {
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Serializes the entire content of the context to a string.
        /// </summary>
        /// <returns>A serialized representation of the entire context.</returns>
        public string Serialize()
        {
            BinaryWriter writer;
            SerializationContext sc;
            MemoryStream stream = BeginSerialization( out sc, out writer );

            // The order written here is the exact order Deserialize reads: model version, tracking
            // flag, then nine option values.
            writer.Write( GetModelVersion() );
            writer.Write( tracker != null );
            writer.Write ( (int)this.rowIdentityType );
            writer.Write ( ( int )this.dataSource );
            writer.Write ( this.checkUpdateConflicts );
            writer.Write ( this.updateModifiedColumnsOnly );
            writer.Write ( this.listAutoLoadEnabled );
            writer.Write ( this.attemptLockingWait );
            writer.Write ( this.performBasicDataValidation );
            writer.Write ( this.performServerValidation );
            writer.Write ( this.autoDeleteDependentRecords );

            // Every object that will be written is registered first, so WriteObjectRegister can
            // emit the whole object table before any reference to those objects appears in the
            // stream.
            if ( tracker != null )
            {
                foreach ( object obj in tracker.Values )
                {
                    sc.Register( obj );
                }
            }

            if ( dataSet != null )
            {
                sc.Register( dataSet );
            }

            if ( objectReferenceStore != null )
            {
                foreach ( object r in objectReferenceStore )
                {
                    sc.Register( r );
                }
            }

            // After the register come the temporary-id counter, the data set and the
            // reference-store list, matching the reads at the end of Deserialize.
            sc.WriteObjectRegister( writer );

            writer.Write( nextTemporaryID );
            sc.WriteObject( dataSet, writer );
            sc.WriteList<DataObject>( objectReferenceStore, writer );

            return EndSerialization( stream );
        }

        /// <summary>
        /// Deserializes a serialized context.
        /// </summary>
        /// <param name="content">The serialized representation of a previously saved context.</param>
        public void Deserialize( string content )
        {
            SerializationContext sc;
            BinaryReader reader;
            BeginDeserialization( content, out sc, out reader );

            // A stream from a different model version is rejected before any state of this context
            // is touched.
            string modelVersion = reader.ReadString();
            if ( modelVersion != GetModelVersion() )
            {
                throw new SerializedContextVersionMismatchException( modelVersion, GetModelVersion() );
            }
            
            // From here on the current state is replaced piece by piece; an exception later in the
            // stream leaves the context partly restored.
            tracker = null;
            bool objectTrackingEnabled = reader.ReadBoolean();
            if ( objectTrackingEnabled )
            {
                tracker = new Dictionary<TrackingIdentity, DataObject>();
            }

            this.rowIdentityType = (RowIdentityType)reader.ReadInt32();
            this.dataSource = (DataSourceType)reader.ReadInt32();
            this.checkUpdateConflicts = reader.ReadBoolean();
            this.updateModifiedColumnsOnly = reader.ReadBoolean();
            this.listAutoLoadEnabled = reader.ReadBoolean();
            this.attemptLockingWait = reader.ReadInt32();
            this.performBasicDataValidation = reader.ReadBoolean();
            this.performServerValidation = reader.ReadBoolean();
            this.autoDeleteDependentRecords = reader.ReadBoolean();

            sc.ReadObjectRegister( reader );

            // Restored rows are bound to this context directly rather than through Attach, so they
            // keep their serialized TrackingID. Only rows with a non-empty id enter the tracker,
            // and a repeated id overwrites the earlier entry.
            foreach ( object obj in sc.RegisteredObjects )
            {
                DataObject row = obj as DataObject;
                if ( row != null )
                {
                    row.Context = this;
                    if ( tracker != null && row.TrackingID != TrackingIdentity.Empty )
                    {
                        tracker[ row.TrackingID ] = row;
                    }
                }
            }

            // Restoring the counter keeps new temporary ids numbered after the saved ones.
            nextTemporaryID = reader.ReadInt64();
            dataSet = sc.ReadObject<DataSet>( reader );
            if ( dataSet != null )
            {
                dataSet.Context = this;
            }

            // A null list means the saved context had no reference store, so the store stays unset
            // and is created empty on demand.
            objectReferenceStore = null;
            ICollection<DataObject> list = sc.ReadList<DataObject>( reader );
            if ( list != null )
            {
                objectReferenceStore = new ObjectReferenceStore();
                objectReferenceStore.AddRange( list );
            }
        }

        /// <summary>
        /// Serializes a collection of DataObject.
        /// </summary>
        /// <param name="objs">collection of DataObject.</param>
        /// <returns>A serialized representation of the collection.</returns>
        public string Serialize( ICollection<DataObject> objs )
        {
            // Unlike the whole-context form, no options or counter are written: only the model
            // version, the object register and the list of the given objects.
            BinaryWriter writer;
            SerializationContext sc;
            MemoryStream stream = BeginSerialization( out sc, out writer );

            // first register all
            foreach ( DataObject obj in objs )
            {
                // Register takes no writer, so registering before the model version is written
                // does not change the order of the stream.
                sc.Register( obj );
            }

            writer.Write( GetModelVersion() );

            sc.WriteObjectRegister( writer );
            sc.WriteList( objs, writer );

            return EndSerialization( stream );
        }
        
        /// <summary>
        /// Deserializes a collection of DataObject.
        /// </summary>
        /// <param name="content">A serialized representation of the collection.</param>
        /// <returns>An array of DataObject.</returns>
        public DataObject[] DeserializeObjects( string content )
        {
            SerializationContext sc;
            BinaryReader reader;
            BeginDeserialization( content, out sc, out reader );

            string modelVersion = reader.ReadString();
            if ( modelVersion != GetModelVersion() )
            {
                throw new SerializedContextVersionMismatchException( modelVersion, GetModelVersion() );
            }

            // restore object list
            sc.ReadObjectRegister( reader );

            // set the objects to the same context as receiver's
            foreach ( object obj in sc.RegisteredObjects )
            {
                // Every deserialized DataObject, including ones only reachable from the listed
                // objects, goes through Attach, which clears its saved TrackingID and assigns a
                // fresh one in this context; Attach throws if an object already has a context.
                DataObject row = obj as DataObject;
                if ( row != null )
                {
                    Attach( row );
                }
            }

            ICollection<DataObject> list = sc.ReadList<DataObject>( reader );
            List<DataObject> ret = new List<DataObject>();
            // A null list yields an empty array rather than null.
            if ( list != null )
            {
                ret.AddRange( list );
            }
            return ret.ToArray();
        }


        /// <summary>
        /// Deserializes data objects
        /// </summary>
        /// <typeparam name="T">The type of data object.</typeparam>
        /// <param name="content">A serialized representation of the objects</param>
        /// <returns>An array of the deserialized data objects</returns>
        public T[] DeserializeObjects<T>( string content ) where T : DataObject
        {
            DataObject[] objs = DeserializeObjects( content );
            // Each element is cast to T; an element of another type throws InvalidCastException.
            return Array.ConvertAll( objs, o => ( T )o );
        }

        /// <summary>
        /// Serializes a DataObject.
        /// </summary>
        /// <param name="obj">The DataObject to serialize.</param>
        /// <returns>A serialized representation of the DataObject.</returns>
        public string Serialize( DataObject obj )
        {
            BinaryWriter writer;
            SerializationContext sc;
            MemoryStream stream = BeginSerialization( out sc, out writer );

            // first register all
            sc.Register( obj );

            writer.Write( GetModelVersion() );

            sc.WriteObjectRegister( writer );
            sc.WriteObject( obj, writer );

            return EndSerialization( stream );
        }

        /// <summary>
        /// Deserialize a DataObject.
        /// </summary>
        /// <param name="content">A serialized representation of the DataObject.</param>
        /// <returns>The DataObject.</returns>
        public DataObject DeserializeObject( string content )
        {
            SerializationContext sc;
            BinaryReader reader;
            BeginDeserialization( content, out sc, out reader );

            string modelVersion = reader.ReadString();
            if ( modelVersion != GetModelVersion() )
            {
                throw new SerializedContextVersionMismatchException( modelVersion, GetModelVersion() );
            }

            // restore object list
            sc.ReadObjectRegister( reader );

            // set the objects to the same context as receiver's
            foreach ( object obj in sc.RegisteredObjects )
            {
                DataObject row = obj as DataObject;
                if ( row != null )
                {
                    // Attach runs for every registered row before the top object is read, so the
                    // returned object and everything it references already belong to this context.
                    this.Attach( row );
                }
            }

            return sc.ReadObject<DataObject>( reader );
        }

        public string Serialize( ApplyChangesException exception )
        {
            BinaryWriter writer;
            SerializationContext sc;
            MemoryStream stream = BeginSerialization( out sc, out writer );
            exception.Serialize( sc, writer );

            // Same Base64 encoding that EndSerialization applies.
            return Convert.ToBase64String( stream.ToArray() );
        }

        public ApplyChangesException DeserializeApplyChangesException( string content )
        {
            SerializationContext sc;
            BinaryReader reader;
            BeginDeserialization( content, out sc, out reader );           
            // Unlike the object forms, this and the other result deserializers check no model
            // version; only the serializer version is read.
            return ApplyChangesException.Deserialize( sc, reader );
        }

        public string Serialize( DataValidationResult dvr )
        {
            BinaryWriter writer;
            SerializationContext sc;
            MemoryStream stream = BeginSerialization( out sc, out writer );
            dvr.Serialize( sc, writer );

            return EndSerialization( stream );
        }

        public DataValidationResult DeserializeDataValidationResult( string content )
        {
            SerializationContext sc;
            BinaryReader reader;
            BeginDeserialization( content, out sc, out reader );
            return DataValidationResult.Deserialize( sc, reader );
        }

        public string Serialize( FunctionInvokeInfo invokeInfo )
        {
            BinaryWriter writer;
            SerializationContext sc;
            MemoryStream stream = BeginSerialization( out sc, out writer );
            invokeInfo.Serialize( sc, writer );

            return EndSerialization( stream );
        }

        public void DeserializeFunctionInvokeInfo( string content, FunctionInvokeInfo target )
        {
            SerializationContext sc;
            BinaryReader reader;
            BeginDeserialization( content, out sc, out reader );
            target.Deserialize( sc, reader );
        }

        public T DeserializeFunctionInvokeInfo<T>( string content )
            where T : FunctionInvokeInfo, new()
        {
            SerializationContext sc;
            BinaryReader reader;
            BeginDeserialization( content, out sc, out reader );
            // T needs a public parameterless constructor; the fresh instance is filled in place
            // from the stream.
            T ret = new T();
            ret.Deserialize( sc, reader );
            return ret;
        }

        /// <summary>
        /// Gets a table of the specified name.
        /// </summary>
        /// <param name="name">The name of the table.</param>
        /// <returns>The table.</returns>
        public ITable GetTableByName( string name )
        {
            ITable ret = null;
            // The argument is trimmed and upper-cased, while table names are only upper-cased, so
            // a match ignores case but a table name with surrounding spaces never matches. A null
            // name throws NullReferenceException, and no match returns null.
            name = name.Trim().ToUpperInvariant();
            foreach ( View v in GetAllViews() )
            {
                // Each View from GetAllViews must also be an ITable, or this cast throws
                // InvalidCastException.
                ITable t = ( ITable )v;
                if ( t.Name.ToUpperInvariant() == name )
                {
                    ret = t;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Gets all tables in the context.
        /// </summary>
        public ITable[] GetAllTables()
        {
            View[] tables = GetAllViews();
            ITable[] ret = new ITable[tables.Length];
            for ( int t = 0; t < tables.Length; ++t )
            {
                // Same cast as in GetTableByName, applied to every view in order.
                ret[ t ] = (ITable)tables[ t ];
            }
            return ret;
        }

        /// <summary>
        /// Ensure those fields are valid according to the current System Checker entries.
        /// </summary>
        internal void SynchronizeFields( Session session, 
            ICollection<FieldDefinition> fieldDefs, List<string> errorList,
            out Exception exception )
        {
            // Names without a Field are appended to the caller's errorList. After each loop step
            // where the list is non-empty, exception is rebuilt from the whole list, so it also
            // carries names the caller put there earlier; with an empty fieldDefs it stays null.
            exception = null;
            foreach(FieldDefinition fldDef in fieldDefs )
            {
                Field fld = GetField( fldDef.Name );
                if ( fld != null )
                {
                    // Found fields get their back-end definition built through the given session.
                    fld.CreateDaltavoFieldDefinition( session );
                }
                else 
                {
                    errorList.Add( fldDef.Name );
                }

                if ( errorList.Count > 0 )
                {
                    exception = new FieldsNotFoundException( errorList.ToArray() );
                }
            }
        }

        MemoryStream BeginSerialization( out SerializationContext sc, out BinaryWriter writer )
        {
            MemoryStream stream = new MemoryStream();
            writer = new BinaryWriter( stream );
            sc = new SerializationContext( this );

            // The serializer version always comes first, ahead of any model version, and
            // VerifySerializerVersion consumes it again.
            writer.Write( serializerVersion );

            return stream;
        }

        string EndSerialization( MemoryStream stream )
        {
            return Convert.ToBase64String( stream.ToArray() );
        }

        void BeginDeserialization( string content, out SerializationContext sc, out BinaryReader reader )
        {
            // Input that is not valid Base64 makes Convert.FromBase64String throw FormatException
            // before anything is read.
            MemoryStream stream = new MemoryStream( Convert.FromBase64String( content ));
            sc = new SerializationContext( this );
            reader = new BinaryReader( stream );

            VerifySerializerVersion( reader );
        }

        void VerifyThread()
        {
            // Each context is bound to the thread recorded in RootContextData; snapshots share the
            // root's thread id, so every instance must be used from that one thread.
            if ( RootData.ThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId )
            {
                throw new CrossThreadException();
            }
        }

        void VerifyIsDatabase()
        {
            if ( Options.DataSource != DataSourceType.Database )
            {
                throw new DatasetUnsupportedOperationException();
            }
        }

        void VerifySerializerVersion( BinaryReader reader )
        {
            // Consumes the leading Int32 so the reader sits on the payload that follows.
            int ver = reader.ReadInt32();
        }

        protected virtual int GetDefaultLanguage()
        {
            // Negative means no default language; a derived context returns a language number to
            // have it stored in the connection settings.
            return -1;
        }

        /// <summary>
        /// Cache of column containers per ViewTemplate, created on first request and kept for the
        /// lifetime of the context.
        /// </summary>
        readonly Dictionary<ViewTemplate, ColumnContainer> columnContainers
            = new Dictionary<ViewTemplate, ColumnContainer>();

        internal ColumnContainer GetColumnContainer( ViewTemplate viewTemplate )
        {
            // Runs on the owning thread only; the template builds the container for this context
            // the first time it is asked for.
            VerifyThread();
            ColumnContainer ret;
            if ( !columnContainers.TryGetValue( viewTemplate, out ret ))
            {
                ret = viewTemplate.CreateColumnContainer( this );
                columnContainers.Add( viewTemplate, ret );
            }
            return ret;
        }

        internal T GetRow<T>( object id ) where T : DataObject, new()
        {
            // Returns the row object for a key. With tracking on, a tracked object of type T with
            // the same key is reset and reused, otherwise a new T is created; either way the key
            // is then written into it. An object[] key is a composite primary key, and any other
            // key must be a boxed long row id.
            DataObject obj = null;
            // switch to object tracking or data set mode
            bool keyIsArray = id is object[];
            bool objectTrackingEnabled = ObjectTrackingEnabled;
            long numericId = 0;

            if( keyIsArray )
            {
                var values = ( object[] )id;
                // An empty key array skips the tracker lookup even when tracking is on, so a new
                // object is always created; the local copy leaves the context setting unchanged.
                objectTrackingEnabled = objectTrackingEnabled && values.Length > 0;
            }

            if ( objectTrackingEnabled )
            {
                TrackingIdentity trackingID;
                if ( keyIsArray )
                {
                    // Composite keys are tracked by their joined string, e.g. {42, "AB"} becomes
                    // "42$AB".
                    string key = GenerateDataObjectPrimaryKeysAsString( ( object[] )id );
                    trackingID = new TrackingIdentity( typeof( T ), key );
                }
                else
                {
                    // Unboxing needs exactly a long; a boxed int throws InvalidCastException here
                    // and again when the id is assigned below.
                    numericId = ( long )id;
                    trackingID = new TrackingIdentity( typeof( T ), numericId );
                }

                if ( !tracker.TryGetValue( trackingID, out obj ))
                {
                    obj = null;
                }
            }

            // lookup failed, so create new
            if ( obj != null )
            {
                // reuse DataObject
                obj.Reset();
            }
            else
            {
                // Activator.CreateInstance<T> runs T's public parameterless constructor.
                obj = (DataObject)Activator.CreateInstance<T>();
            }

            // set identity
            if ( keyIsArray )
            {
                // Composite keys mark the object as having no row identity before the key values
                // are written into its primary-key fields.
                obj.HasIdentity = false;
                obj.SetPrimaryKeyFieldValues( ( object[] )id, true );
            }
            else
            {
                obj.ID = ( long )id;
            }

            // A reused tracked object already has this context and skips Attach; a new one is
            // attached, which also puts it in the tracker when tracking is on.
            if ( obj.Context == null )
            {
                Attach( obj );
            }

            return ( T )obj;
        }

        protected internal T GetEntity<T>() where T : Entity, new()
        {
            // Each context holds at most one Entity per type T, created on first request and bound
            // to this context.
            VerifyThread();
            Entity ret;
            if ( !entityDictionary.TryGetValue( typeof( T ), out ret ))
            {
                ret = (Entity)Activator.CreateInstance<T>();
                ret.Context = this;
                entityDictionary[ typeof( T ) ] = ret;
            }
            return ( T )ret;
        }

        protected T GetEntityGroup<T>() where T : EntityGroup, new()
        {
            // Each EntityGroup type is created once per context and initialized with this context
            // before it is cached.
            VerifyThread();
            EntityGroup ret;
            if ( !groupDictionary.TryGetValue( typeof( T ), out ret ))
            {
                ret = (EntityGroup)Activator.CreateInstance<T>();
                ret.Initialize( this );
                groupDictionary[ typeof( T ) ] = ret;
            }
            return ( T )ret;
        }

        /// <summary>
        /// Generates a string key for a given object key value.
        /// </summary>
        /// <param name="keyValues">The key value components used to retrieve a data object.</param>
        /// <returns>A string key that identifies the DataObject being retrieved.</returns>
        internal static string GenerateDataObjectPrimaryKeysAsString( object[] keyValues )
        {
            // Each component's ToString is used, so a null component throws
            // NullReferenceException. Example: {42, "AB"} gives "42$AB", a single value gives its
            // own ToString, and an empty array gives an empty string.
            string[] keyList = Array.ConvertAll(keyValues, o => o.ToString() );
            return string.Join( "$", keyList );
        }

        /// <summary>
        /// Inserts, updates, and deletes data objects according to their state as tracked by the current instance of the data context.
        /// </summary>
        /// <remarks>
        /// This method also performs validation as part of the insert or update process.
        /// Current validation consists of numeric conversion, date validation, and bounds checking 
        /// </remarks>
        /// <exception cref="ApplyChangesException">An error occurred updating data objects to the underlying data source.</exception>
        /// <exception cref="InvalidOperationException"> You are trying to update a read-only dataset</exception>
        /// <exception cref="AcquireUpdateLockTimeoutException"> The code failed to acquire the Update lock (after the default or specified wait time)</exception> <seealso cref="Options.AttemptUpdateLockingWait"/>
        public void SubmitChanges()
        {
            // Checks run in this order: thread, data source, tracking; then optional server
            // validation, which is a full simulated pass, and finally the real pass.
            this.VerifyThread();
            this.VerifyIsDatabase();

            if ( !ObjectTrackingEnabled )
            {
                throw new InvalidOperationException( Res.Text( "SubmitChanges can only be called on an updatable context.\nYou must specify if a context is updatable when instantiating it (by specifying 'true' as the parameter).\nDataContext context = new DataContext(true)" ) );
            }

            // now we validate on the server side
            if ( Options.PerformServerValidationOnSubmitChanges )
            {
                DataValidationResult result = ValidateChanges();
                if ( !result.IsSuccessful )
                {
                    // Validation failures stop the submit before any lock is taken or row written;
                    // only the error list is passed, with no conflicts.
                    throw new ApplyChangesException( result.InvalidObjects, null );
                }
            }
            
            IList<DataObjectErrorInfo> failList;
            IList<ObjectChangeConflict> conflictList;
            // The private overload always sets non-null lists; any conflict or failure surfaces
            // only as the exception below.
            SubmitChanges( false, out failList, out conflictList );

            if ( failList.Count > 0 || conflictList.Count > 0)
            {
                throw new ApplyChangesException( failList, conflictList );
            }
        }

        /// <summary>
        /// Validates the changes made to the underlying dataset, but does not send the changes to the database
        /// </summary>
        /// <remarks>
        /// This method also performs validation as part of the insert or update process.
        /// Current validation consists of numeric conversion, date validation, and bounds checking 
        /// </remarks>
        /// <exception cref="InvalidOperationException"> You are trying to validate a non-updatable context</exception>
        public DataValidationResult ValidateChanges()
        {
            // Same preconditions as SubmitChanges, but only a simulated pass runs, so nothing is
            // locked, written, committed or rolled back.
            this.VerifyThread();
            this.VerifyIsDatabase();

            if ( !ObjectTrackingEnabled )
            {
                throw new InvalidOperationException( Res.Text( "Object tracking is not enabled" ));
            }

            DataValidationResult result = new DataValidationResult();
            IList<DataObjectErrorInfo> failList;
            IList<ObjectChangeConflict> conflictList;
            // File operations run with simulateOnly true, and the private overload skips the
            // commit and rollback step.
            SubmitChanges( true, out failList, out conflictList );

            // Conflicts found during simulation are dropped; only per-object errors reach the
            // result.
            foreach ( DataObjectErrorInfo objError in failList )
            {
                result.Add( objError );
            }

            return result;
        }

        /// <summary>
        /// Sets default values for a new DataObject.
        /// </summary>
        /// <param name="dataObject">The object.</param>
        public void SetDefaultValues( IRowObject dataObject )
        {
            // Two passes over the base template's fields: the first collects distinct
            // system-variable defaults so they are fetched in one call, the second writes every
            // non-null default. Example: three fields defaulting to the same variable cause one
            // lookup, not three.
            DataObject obj = dataObject as DataObject;
            if ( obj != null )
            {
                // get sysvars first.
                List<SysVarDefinition> sysvarList = new List<SysVarDefinition>();
                foreach ( Field f in obj.BaseViewTemplate.AllFields )
                {
                    if ( f.DefaultValue is SysVarDefinition )
                    {
                        var sv = (SysVarDefinition)f.DefaultValue;
                        if ( !sysvarList.Contains( sv ))
                        {
                            sysvarList.Add( sv );
                        }
                    }
                }

                Dictionary<SysVarDefinition, object> sysvarVal = new Dictionary<SysVarDefinition, object>();
                if ( sysvarList.Count > 0 )
                {
                    object[] vals = GetSystemVariableValues( sysvarList.ToArray() );
                    for ( int i = 0; i < sysvarList.Count; ++i )
                    {
                        var svdef = sysvarList[ i ];
                        // vals lines up index by index with sysvarList, because
                        // GetSystemVariableValues fills its result in request order.
                        sysvarVal[ svdef ] = vals[i];
                    }
                }

                foreach ( Field f in obj.BaseViewTemplate.AllFields )
                {
                    // the default value could be:
                    // - null
                    // - DB null
                    // - an IDefaultValue
                    // - an object
                    object val = null; // DB null and a null value are equivalent
                    if ( f.DefaultValue is SysVarDefinition )
                    {
                        SysVarDefinition svdef = (SysVarDefinition)f.DefaultValue;
                        // A variable the back end reported as missing comes back as null, and the
                        // field is then left untouched.
                        if ( !sysvarVal.TryGetValue( svdef, out val ))
                        {
                            val = null;
                        }
                    }
                    else
                    {
                        val = f.DefaultValue;
                    }

                    // Null defaults, including unresolved system variables, are skipped, so the
                    // field keeps its current value.
                    if ( val != null )
                    {
                        obj.SetValue( f, val, false );
                    }
                }
            }
        }

        /// <summary>
        /// Static, so the level set by EnableCommLogging applies to every context in the process.
        /// </summary>
        internal static LogLevel commLogLevel = (LogLevel)int.MinValue;
        public static void SetDbNullValue( Type type, object value )
        {
            // DataObject.DbNullValues is a static map shared by all contexts; a later call for the
            // same type replaces the earlier value.
            DataObject.DbNullValues[ type ] = value;
        }
        public static void EnableCommLogging( bool enabled, LogLevel logLevel )
        {
            SessionManager.EnableLogging( enabled );
            commLogLevel = logLevel;
        }
        public static void DisableUnmanaged()
        {
            // Static pass-through to SessionManager, so it affects every context, not just this
            // one.
            SessionManager.DisableUnmanaged();
        }

        public object GetDbNullValue( Type type )
        {
            object val;
            // Returns null when no value has been registered for the type.
            if ( !DataObject.DbNullValues.TryGetValue( type, out val ))
            {
                val = null;
            }
            return val;
        }

        internal object[] GetSystemVariableValues( params SysVarDefinition[] variables )
        {
            // Cached names are answered from RootContextData.SysVarCache; the rest go to the
            // session in one call. Example: for [A cached, B, C], the call list is [B, C] and
            // idxTransfer is [1, 2], so result 0 goes to ret[1] and result 1 to ret[2].
            object[] ret = new object[ variables.Length ];

            List<SystemVariableInfo> callList = new List<SystemVariableInfo>();
            List<string> callListName = new List<string>();
            List<int> idxTransfer = new List<int>();
            List<bool> cacheIt = new List<bool>();
            for ( int i = 0; i < variables.Length; ++i )
            {
                SysVarDefinition sv = variables[ i ];
                string sysvarName = sv.Name;
                object cachedValue;
                if ( RootData.SysVarCache.TryGetValue( sysvarName, out cachedValue ))
                {
                    ret[ i ] = cachedValue;
                }
                else
                {
                    // add to call list
                    SystemVariableInfo info = new SystemVariableInfo();
                    info.Name = sysvarName;
                    // Numeric variables are requested as decimals with the definition's length and
                    // decimals, all others as strings; IsFunction picks the evaluation routine
                    // type.
                    info.DataType = sv.IsNumeric ? SystemVariableDataType.Decimal : SystemVariableDataType.String;
                    info.Length = sv.Length;
                    info.Decimals = sv.Decimals;
                    info.EvaluationRoutineName = sv.Program;
                    info.EvaluationRoutineType = sv.IsFunction ? SystemVariableEvaluationRoutineType.Function
                        : SystemVariableEvaluationRoutineType.DynamicCall;
                    // Dynamic variables are queried again every time; other values are cached in
                    // the root data, shared with every snapshot, once they are found.
                    bool cachable = !sv.IsDynamic; // only cache if it is not dynamic

                    callList.Add( info );
                    idxTransfer.Add( i );
                    callListName.Add( sysvarName );
                    cacheIt.Add( cachable );
                }
            }
            if ( callList.Count > 0 )
            {
                SystemVariableQueryResult[] queryResult;
                // A live connection is needed only when something is not cached; a fully cached
                // request never touches the session.
                using ( SessionHandle handle = GetSession( this, true ))
                {
                    Session session = ( Session )handle;

                    queryResult = session.GetSystemVariableValues( callList.ToArray() );
                }

                // Results are matched by position against the parallel lists; a result with Exists
                // false leaves its slot null and is not cached, so it is asked for again next
                // time.
                for ( int i = 0; i < queryResult.Length; ++i )
                {
                    SystemVariableQueryResult r = queryResult[ i ];
                    if ( r.Exists )
                    {
                        int destIndex = idxTransfer[ i ];
                        ret[ destIndex ] = r.Value;
                        bool cachable = cacheIt[ i ];
                        if ( cachable )
                        {
                            string varName = callListName[ i ];
                            RootData.SysVarCache[ varName ] = r.Value;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Marks a lock taken by AutoLockRow so UnlockRow can tell it from a handler's lock; it
        /// holds the three ids passed to ApplyLock, reused for ReleaseLock.
        /// </summary>
        class AutoLockInfo
        {
            public readonly string[] LockIds;
            public AutoLockInfo( string[] lockIds )
            {
                LockIds = lockIds;
            }
        }

        /// <summary>
        /// Carries which foreign-key phase is running, true before the database writes and false
        /// after them, through the recursive UpdateForeignKeys calls.
        /// </summary>
        public class FKUpdateInfo
        {
            readonly public bool IsBeforeUpdate;
            public FKUpdateInfo( bool isBeforeUpdate )
            {
                IsBeforeUpdate = isBeforeUpdate;
            }
        }

        void UpdateAllObjectsForeignKeys( bool isBeforeUpdate )
        {
            // Tracking must be on; every tracked row is visited, and child rows may be reached
            // again through recursion.
            FKUpdateInfo updateInfo = new FKUpdateInfo( isBeforeUpdate );
            foreach ( DataObject obj in tracker.Values )
            {
                UpdateForeignKeys( obj, updateInfo );
            }
        }

        void UpdateForeignKeys( DataObject obj, FKUpdateInfo updateInfo )
        {
            // Deleted or detached rows neither give nor take key values.
            if ( !obj.IsDeletedOrDetached )
            {
                foreach ( SubListBase s in obj.Relations )
                {
                    // A zero ForeignKeysAutoTransferFor mask turns key transfer off for this
                    // relation.
                    if ( s.ForeignKeysAutoTransferFor != 0 )
                    {
                        bool doUpdateFK = false;
                        // A relation transfers keys in one phase only; any other
                        // ForeignKeysAutoTransfer value leaves doUpdateFK false.
                        switch ( s.ForeignKeysAutoTransfer )
                        {
                            case RelationshipAutoTransferForeignKeyValues.BeforeDatabaseUpdate:
                                doUpdateFK = updateInfo.IsBeforeUpdate;
                                break;
                            case RelationshipAutoTransferForeignKeyValues.AfterDatabaseUpdate:
                                doUpdateFK = !updateInfo.IsBeforeUpdate;
                                break;
                        }

                        // update child's foreign key
                        if ( doUpdateFK )
                        {
                            bool isFKInChild = true;
                            // Only a SubObject can keep its keys on the parent side; other
                            // relations always keep them in the child.
                            if ( s is SubObject )
                            {
                                isFKInChild = ( (SubObject)s ).ForeignKeysLocation == RelationshipForeignKeysLocation.Child;
                            }

                            //
                            // foreign keys are in child
                            //
                            if ( isFKInChild )
                            {
                                UpdateChildrenForeignKeys( s, updateInfo );
                            }
                            //
                            // foreign keys are in parent
                            //
                            else
                            {
                                // update parents with new family values
                                UpdateParentForeignKeys( obj, (SubObject)s, updateInfo );
                            }
                        }
                    }
                }
            }
        }

        bool AdjustFKForNewRelations( SubListBase relationship )
        {
            // The three helpers test one flag each of the ForeignKeysAutoTransferFor mask, so a
            // relation can enable any mix of new, existing and removed links.
            return ( relationship.ForeignKeysAutoTransferFor & RelationshipAutoTransferForeignKeyValuesFor.NewRelation ) != 0;
        }
        bool AdjustFKForExistingRelations( SubListBase relationship )
        {
            return ( relationship.ForeignKeysAutoTransferFor & RelationshipAutoTransferForeignKeyValuesFor.ExistingRelation ) != 0; ;
        }
        bool AdjustFKForRemovedRelations( SubListBase relationship )
        {
            return ( relationship.ForeignKeysAutoTransferFor & RelationshipAutoTransferForeignKeyValuesFor.RemovedRelation ) != 0; ;
        }

        /// <summary>
        /// Copies the parent's primary-key values into the link fields of the chosen children and
        /// recurses so grandchildren see the new keys; removed children are then deleted for a
        /// SubList, or have their link fields reset to defaults otherwise.
        /// </summary>
        void UpdateChildrenForeignKeys( SubListBase relationship, FKUpdateInfo updateInfo )
        {
            // take children and updates with parents' new PKs
            List<DataObject> children = new List<DataObject>();

            if ( AdjustFKForNewRelations( relationship ))
            {
                children.AddRange( relationship.NewRelationships );
            }
            if ( AdjustFKForExistingRelations( relationship ))
            {
                children.AddRange( relationship.ExistingRelationships );
            }

            if ( children.Count > 0 )
            {
                // parentValues pairs with Links by index: value i goes into Links[i].Field, e.g. a
                // parent key (7, "X") sets the child's first link field to 7 and its second to
                // "X".
                object[] parentValues = relationship.RetrieveParentPrimaryKeyFieldValues();

                foreach ( DataObject obj in children )
                {
                    // this could be a data object or a sub-data object
                    if ( !obj.IsDeletedOrDetached )
                    {
                        for ( int i = 0; i < parentValues.Length; ++i )
                        {
                            LinkExpression link = relationship.Links[ i ];
                            object newVal = parentValues[ i ];
                            obj.SetValue( link.Field, newVal, false );
                        }
                        // Recursion comes after the child's own keys are set, so a grandchild
                        // copies the updated values.
                        UpdateForeignKeys( obj, updateInfo ); // subobjects need their id updated first
                    }
                }
            }

            // mark removed children as default
            if ( AdjustFKForRemovedRelations( relationship ))
            {
                foreach ( DataObject s in relationship.DeletedRelationships )
                {
                    if ( !s.IsDeletedOrDetached )
                    {
                        if ( relationship is SubList )
                        {
                            // A removed member of a SubList is marked Deleted, which makes it a
                            // pending change for the update walks that follow.
                            Delete( s );
                        }
                        else
                        {
                            foreach ( LinkExpression link in relationship.Links )
                            {
                                // Other relation kinds keep the removed row but reset each link
                                // field to its default, recursing after each field.
                                s.SetValue( link.Field, link.Field.RetrieveDefaultValue( this ), false );
                                UpdateForeignKeys( s, updateInfo );
                            }
                        }
                    }
                }
            }
        }

        void UpdateParentForeignKeys( DataObject obj, SubObject relationship, FKUpdateInfo updateInfo )
        {
            // Copies a child's foreign-key values into the parent's link fields when the SubObject
            // keeps its keys on the parent side.
            bool doParentUpdate = false;

            bool hasNewChanges = AdjustFKForNewRelations( relationship );
            bool hasExistingRelations = AdjustFKForExistingRelations( relationship );
            bool hasRemovedRelations = AdjustFKForRemovedRelations( relationship );

            bool hasNewRelationships = relationship.NewRelationships.Count > 0;
            bool hasRemovedRelationships = relationship.DeletedRelationships.Count > 0;
            bool hasExistingRelationships = relationship.ExistingRelationships.Count > 0;

            // Runs only when some link kind is both enabled in the mask and has members; e.g. a
            // mask with only NewRelation and no new members skips the copy.
            doParentUpdate = hasNewRelationships && hasNewChanges ||
                hasRemovedRelationships && hasRemovedRelations ||
                hasExistingRelationships && hasExistingRelations;

            if ( doParentUpdate )
            {
                // Only plain column links can be copied field to field; a single link of another
                // kind cancels the whole copy.
                bool isColumnLink = true;
                foreach ( LinkExpression link in relationship.Links )
                {
                    isColumnLink = link is ColumnLinkExpression;
                    if ( !isColumnLink )
                    {
                        break;
                    }
                }

                // check if all links are ColumnLinkExpression's
                if ( isColumnLink )
                {
                    // fetch a child
                    DataObject child = Utility.First( relationship.AllObjects );
                    // Only the first child is used; with no child, or a deleted or detached one,
                    // the parent keeps its values.
                    if ( child != null && !child.IsDeletedOrDetached )
                    {
                        // The child's own keys are settled first so the values copied up are
                        // current.
                        UpdateForeignKeys( child, updateInfo ); // children need their fks updated first
                        foreach ( LinkExpression link in relationship.Links )
                        {
                            ColumnLinkExpression clink = link as ColumnLinkExpression;

                            object parentValue;
                            if ( child != null )
                            {
                                parentValue = child.GetValue( clink.Field ); // get child's Foreign Key and update parent's primary key
                            }
                            else
                            {
                                parentValue = clink.ParentField.RetrieveDefaultValue( this );
                            }

                            obj.SetValue( clink.ParentField, parentValue, false );
                        }
                    }
                }
            }
        }

        void LockAndDetectConflictAndUpdateRow( IEnumerable<DataObject> objects, bool simulateOnly, bool doUpdate,
            bool firstPass, Session session, Dictionary<DataObject, object> locks, 
            IList<DataObjectErrorInfo> errorInfo, IList<ObjectChangeConflict> conflictInfo )
        {
            // One walk over the rows. Non-new rows not yet locked get locked if
            // LockRowBeforeUpdate is on and conflict-checked if CheckUpdateConflicts is on, unless
            // simulating. With doUpdate true each row is then written; once any conflict or error
            // exists, doUpdate turns false for the rest of the walk, except in simulation, where
            // every row is still tried.
            foreach ( DataObject row in objects )
            {
                // Modified rows always qualify; with UpdateModifiedColumnsOnly off, unmodified
                // rows qualify too on the first pass, so every row gets one full write.
                bool updateAvailable = row.State == DataObjectState.Modified;
                
                if ( !Options.UpdateModifiedColumnsOnly )
                {
                    if ( firstPass )
                    {
                        updateAvailable = updateAvailable || row.State == DataObjectState.Unmodified;
                    }
                }

                //
                // objects marked for auto delete are those at child-levels
                //
                if ( updateAvailable // modified || FIRST pass unmodified
                    || row.State == DataObjectState.Deleted // marked for deletion
                    || row.State == DataObjectState.New //empty == New
                    || row.MarkedForAutoDelete // (cascaded deletion)
                    )
                {
                    //
                    // lock row before update and detect for updating conflicts
                    //
                    if ( row.State != DataObjectState.New && !simulateOnly && !locks.ContainsKey( row ))
                    {
                        // With LockRowBeforeUpdate off the row never enters locks, so the conflict
                        // check below runs again on every walk for that row.
                        if ( Options.LockRowBeforeUpdate )
                        {
                            Logger.Logging.Info( "Locking row", row );
                            object lockInfo = LockRow( row );
                            // Each lock is recorded so the finally block in SubmitChanges can
                            // release it exactly once.
                            locks.Add( row, lockInfo );
                        }

                        //
                        // do update conflict detection
                        //
                        if ( Options.CheckUpdateConflicts )
                        {
                            DetectUpdateConflict( row, conflictInfo );
                        }
                    }

                    // there could be errorInfo from the first pass on modified
                    // if there are issues, then dont do it again
                    if ( !simulateOnly )
                    {
                        if ( doUpdate )
                        {
                            // Errors and conflicts from earlier rows or earlier walks count too,
                            // because the lists are shared for the whole submit.
                            doUpdate = conflictInfo.Count == 0 && errorInfo.Count == 0;
                        }
                    }

                    if ( doUpdate )
                    {
                        UpdateRow( row, session, simulateOnly, errorInfo, conflictInfo, firstPass );
                    }
                }
            }
        }

    
        void SubmitChanges( bool simulateOnly, out IList<DataObjectErrorInfo> errorInfo,
            out IList<ObjectChangeConflict> conflictInfo )
        {
            // Core of submit and validation. Foreign keys are moved for the before phase, a
            // connected session is taken, and rows are collected. A first walk only locks and
            // checks conflicts; if none were found, update walks repeat while any row is still not
            // Unmodified after after-phase key transfer, at most eleven times. Unless simulating,
            // it then rolls back on any error, conflict or exception, or commits when no manual
            // transaction is open, and always releases the locks.
            Logger.Logging.Info( "Begin submit changes..." );

            // uodate foreign keys
            UpdateAllObjectsForeignKeys( true );

            // Both lists are shared by every walk of this submit and handed back to the caller.
            errorInfo = new List<DataObjectErrorInfo>();
            conflictInfo = new List<ObjectChangeConflict>();

            // The shared session must already be connected; the whole submit, including rollback
            // or commit, uses this one session.
            using ( SessionHandle handle = GetSession( this, true ) )
            {
                Dictionary<DataObject, object> locks = new Dictionary<DataObject, object>();

                bool firstPass = true;

                try
                {
                    Exception failException = null;

                    Session session = (Session)handle;

                    try
                    {
                        // iterate until no update is taking place 
                        // (updates could reset some data in parents objects)
                        int iteration = 0;
                        List<DataObject> tracked = new List<DataObject>();


                        if ( Options.AutoDeleteDependentRecords )
                        {
                            // Working on copies lets UpdateRow detach deleted rows from the
                            // tracker without changing the list being walked.
                            var allTrackedObjects = new List<DataObject>( tracker.Values );
                            var deleteObjects = new List<DataObject>();
                            var deleteIndex = new Dictionary<DataObject, bool>();

                            //
                            // create a seperate list of 'deleting' objects
                            //
                            foreach ( DataObject deleteObj in allTrackedObjects )
                            {
                                // deleteIndex keeps each object once, even if it is a dependent of
                                // several deleted rows or is itself deleted. Each Deleted row is
                                // followed in deleteObjects by its dependents.
                                if ( deleteObj.State == DataObjectState.Deleted && !deleteIndex.ContainsKey( deleteObj ) )
                                {
                                    deleteObjects.Add( deleteObj );    
                                    deleteIndex[ deleteObj ] = true;                            
                                    
                                    foreach ( var depObj in deleteObj.GetDependentObjects() )
                                    {
                                        if ( !deleteIndex.ContainsKey( depObj ) )
                                        {
                                            deleteObjects.Add( depObj );
                                            deleteIndex[ depObj ] = true;
                                        }
                                    }

                                }
                            }

                            //
                            // mark all objects form delete operation to be auto deleted
                            //
                            foreach ( var deleteObj in deleteObjects )
                            {
                                // Dependents not already Deleted are flagged for cascaded deletion
                                // without changing their state; UpdateRow treats the flag like
                                // Deleted.
                                if ( deleteObj.State != DataObjectState.Deleted )
                                {
                                    deleteObj.MarkedForAutoDelete = true;
                                }
                            }

                            //
                            // delete operation in reverse order
                            //
                            for ( int i = deleteObjects.Count - 1; i >= 0; --i )
                            {
                                // Reversing puts dependents before their parents. Example: Deleted
                                // P with dependents D1 and D2 gives [P, D1, D2], processed as D2,
                                // D1, P, followed by all remaining rows in tracker order.
                                tracked.Add( deleteObjects[ i ] );
                            }
                            //
                            // update operation in order
                            //                        
                            tracked.AddRange( Utility.RemoveElements( allTrackedObjects, deleteObjects, null ) );
                        }
                        else
                        {
                            // Without auto-delete, rows are processed in tracker enumeration
                            // order.
                            tracked.AddRange( tracker.Values );
                        }


                        // Lock-and-check walk only (doUpdate false): no row is written yet.
                        LockAndDetectConflictAndUpdateRow( tracked, simulateOnly, false, firstPass,
                            session, locks, errorInfo, conflictInfo );

                        // True when the first walk recorded no conflicts; any conflict skips the
                        // update loop entirely and leads to the rollback below.
                        bool hasConflicts = conflictInfo.Count == 0;
                        if ( hasConflicts )
                        {
                            bool hasModifications;
                            do // update loop
                            {
                                // iteration is tested before it is incremented, so walks 1 to 11
                                // run and a 12th attempt throws TooManyUpdateCycleException, which
                                // is caught below and causes a rollback.
                                if ( iteration++ > 10 )
                                {
                                    throw new TooManyUpdateCycleException();
                                }

                                // firstPass is still true for the first update walk, even though
                                // the lock walk already ran, so full-row writes happen here.
                                LockAndDetectConflictAndUpdateRow( tracked, simulateOnly, true, firstPass,
                                    session, locks, errorInfo, conflictInfo );

                                hasModifications = false;
                                // quit early if error or conflict
                                if ( !simulateOnly
                                    && errorInfo.Count == 0 && conflictInfo.Count == 0 )
                                {
                                    // update foreign keys after first update
                                    UpdateAllObjectsForeignKeys( false );
                                    // Any row still not Unmodified, e.g. a parent whose keys
                                    // changed during after-phase transfer, starts another walk.
                                    // Simulated runs never loop.
                                    foreach ( DataObject row in tracked )
                                    {
                                        hasModifications = row.State != DataObjectState.Unmodified;
                                        if ( hasModifications )
                                        {
                                            break;
                                        }
                                    }
                                }

                                firstPass = false;
                                if ( hasModifications )
                                {
                                    //update objects for modified objects
                                    tracked.Clear();
                                    // The row list is rebuilt from the tracker, so rows deleted
                                    // and detached in the last walk drop out and the auto-delete
                                    // ordering is not rebuilt.
                                    tracked.AddRange( tracker.Values );
                                }
                            } while ( hasModifications );
                        }
                    }
                    catch ( Exception ex )
                    {
                        // log this exception
                        failException = ex;
                        // The exception is held until the flags, the transaction and the locks
                        // have been handled, and is then rethrown.
                        Logger.Logging.Error( "An unexpected error has occurred while performing an update/simulation", ":", ex.Message, "\n", ex.StackTrace );
                    }

                    // clear the auto-deletion flag, since deletion completes here
                    foreach( var obj in tracker.Values )
                    {
                        // Cleared on every tracked row whether or not the submit worked, so the
                        // flag never carries into the next submit.
                        obj.MarkedForAutoDelete = false;
                    }

                    if ( !simulateOnly )
                    {
                        // Any error, conflict or caught exception reverts the whole submit.
                        bool revert = errorInfo.Count > 0
                            || conflictInfo.Count > 0 || failException != null;


                        LogError( errorInfo, conflictInfo );

                        //
                        // commit or rollback (depends whether this method is called in a transaction)
                        //
                        if ( IsTransactionSupported )
                        {
                            if ( revert )
                            {
                                Logger.Logging.Info( "ROLLBACK changes" );

                                try
                                {
                                    // Rollback runs whether or not a manual transaction is open;
                                    // its failure is only logged, so the original outcome still
                                    // reaches the caller.
                                    session.Rollback();
                                }
                                catch ( Exception ex )
                                {
                                    Logger.Logging.Error( "ROLLBACK failed", ex.Message );
                                }
                            }
                            else
                            {
                                // Inside a manual transaction nothing is committed here;
                                // CommitTransaction does that later.
                                if ( !RootData.IsInTransaction )
                                {
                                    Logger.Logging.Info( "COMMIT changes" );

                                    try
                                    {
                                        session.Commit();
                                    }
                                    catch ( Exception ex )
                                    {
                                        Logger.Logging.Error( "COMMIT failed", ex.Message );
                                        // A failed commit propagates to the caller; the finally
                                        // block still releases the locks.
                                        throw;
                                    }
                                }
                                else
                                {
                                    Logger.Logging.Info( "Changes not committed yet", "-", "manual transaction in progress" );
                                }
                            }
                        }


                        if ( !revert )
                        {
                            // Relation change lists are cleared only after a successful write, so
                            // a reverted submit keeps them for another attempt.
                            foreach ( DataObject row in tracker.Values )
                            {
                                row.ClearRelationChangeLists();
                            }
                        }

                        if ( failException != null )
                        {
                            // When not simulating, the exception is rethrown after the rollback.
                            // During ValidateChanges it is rethrown below.
                            throw failException;
                        }

                    }
                    else if ( failException != null )
                    {
                        // In simulation the caught exception is rethrown with no rollback or
                        // commit.
                        throw failException;
                    }
                }
                finally
                {
                    //
                    // cleanup, remove locks
                    //                
                    foreach ( var pair in locks )
                    {
                        // Each recorded lock is released even after a failure; unlock errors are
                        // logged and swallowed so the remaining locks are still released.
                        DataObject row = pair.Key;
                        Logger.Logging.Info( "Unlocking row", row );

                        try
                        {
                            UnlockRow( row, pair.Value );
                        }
                        catch
                        {
                            Logger.Logging.Error( "Fail to release lock of row", row );
                        }
                    }
                    Logger.Logging.Info( "End submit changes" );
                }
            } // using ( SessionHandle )
        }

        void LogError( IList<DataObjectErrorInfo> failList, IList<ObjectChangeConflict> conflictList )
        {
            // Writes one summary line for conflicts and one combined message listing each failed
            // object with its message.
            if ( conflictList.Count > 0 )
            {
                Logger.Logging.Error( "Update failed as some objects have been updated." );
            }
            if ( failList.Count > 0 )
            {
                StringBuilder w = new StringBuilder();
                w.AppendLine( "Update of the following objects failed:" );
                foreach ( var fail in failList )
                {
                    w.Append( "Object: " );
                    // fail.Object must be non-null here, because ToString is called on it.
                    w.AppendLine( fail.Object.ToString() );
                    w.AppendLine( fail.Message );
                }
                Logger.Logging.Error( w.ToString() );
            }
        }

        /// <summary>
        /// Acquires a lock on the specified row.
        /// </summary>
        /// <param name="row">The row to lock.</param>
        /// <returns>
        /// The lock information needed to release the lock.
        /// </returns>
        /// <exception cref="AcquireUpdateLockTimeoutException">The lock could not be acquired within the configured wait time.</exception>
        object LockRow( DataObject row )
        {
            bool locked;
            object lockInfo;

            // Example with the default wait of 3000: the first failure does not sleep, each later
            // one sleeps 200, and the 16th failure brings totalWait to 3200, which exceeds 3000
            // and throws after fifteen sleeps. A wait of 0 throws on the first failure.
            long totalWait = 0;
            // determine how many attempts we need to attempt.
            long attempts = Options.AttemptUpdateLockingWait;

            do // lock acquisition loop
            {
                {
                    // allow externally handled lock
                    ContextEvents events = GetContextEvents();
                    // A ContextEvents handler may take the lock itself; a null result means no
                    // handler decided, and the built-in lock is used instead.
                    bool? externalLocked = events.InvokeLockObject( row, out lockInfo );

                    // not handled externally, do automatic locking
                    if ( externalLocked != null )
                    {
                        locked = externalLocked.Value;
                    }
                    else
                    {
                        // Every retry calls AutoLockRow again, including its session lookup.
                        locked = AutoLockRow( row, out lockInfo );
                    }
                    
                    if ( !locked )
                    {
                        if ( totalWait > 0 )
                        {
                            System.Threading.Thread.Sleep( 200 );
                        }
                        totalWait += 200;

                        if ( totalWait > attempts )
                        {
                            throw new AcquireUpdateLockTimeoutException( row );
                        }
                    }
                }
            } while ( !locked ); // is !locked then loop
            return lockInfo;
        }

        string[] GetAutoLockNameAndIds( DataObject row )
        {
            // The lock is named by the base view's physical name plus a fixed first id; the second
            // id prefixes A to the primary-key form for rows without identity, or N to the row id
            // otherwise, e.g. a row with ID 57 gives "N57".
            string lockName = row.BaseView.Name.PhysicalName;
            string id1 = "LOPENNET";
            string id2;
            id2 = !row.HasIdentity ? "A" + row.PrimaryKeysAsID : "N" + row.ID;
            
            string[] ids = { lockName, id1, id2 };
            return ids;
        }

        bool AutoLockRow( DataObject row, out object lockInfo )
        {
            bool ret = false;

            using ( SessionHandle handle = GetSession( this, true ))
            {
                Session session = (Session)handle;
                string[] ids = GetAutoLockNameAndIds( row );

                // lockInfo is set before the call, so even a failed attempt returns identifiers;
                // LockRow keeps it only once the lock succeeds.
                lockInfo = new AutoLockInfo( ids );

                string returnCode, returnMessage, wentThroughPost;
                // Success is read only from the returned string; the three out values are not
                // inspected.
                string result = session.ApplyLock( false, ids[ 0 ], ids[ 1 ], ids[ 2 ], 
                    out returnCode, out returnMessage, out wentThroughPost );                    

                Logger.Logging.Info( "AUTO-LOCK: lock name =", ids[ 0 ] + ",",
                    "ID1 =", ids[ 1 ] + ",", "ID2 =", ids[ 2 ] );

                if ( result == "OK" )
                {
                    ret = true;
                }
            }

            return ret;
        }

        bool AutoUnlockRow( DataObject row, AutoLockInfo lockInfo )
        {
            bool ret = false;

            using ( SessionHandle handle = GetSession( this, true ))
            {
                Session session = ( Session )handle;
                string[] ids = lockInfo.LockIds;
                // The same three ids that ApplyLock used identify the lock to release.
                string result = session.ReleaseLock( ids[ 0 ], ids[ 1 ], ids[ 2 ]);
                if ( result == "OK" )
                {
                    ret = true;
                }
            }
            
            return ret;
        }

        void UnlockRow( DataObject row, object lockInfo )
        {
            // The lock info's type decides who releases it: AutoLockInfo came from AutoLockRow,
            // anything else from the ContextEvents handler.
            if ( lockInfo is AutoLockInfo )
            {
                AutoUnlockRow( row, (AutoLockInfo)lockInfo );
            }
            else
            {
                // externally handle lock release
                GetContextEvents().InvokeUnlockObject( row, lockInfo );
            }
        }

        bool DetectUpdateConflict( DataObject row, IList<ObjectChangeConflict> conflictInfo )
        {
            // check that base table has not been updated
            bool ret = true;

            View t = row.BaseView;
            ViewTemplate viewTemplate = row.BaseViewTemplate;
            IDictionary<Field, object> availValues = null;

            List<Field> fields = new List<Field>();

            foreach ( Field f in row.RetrievedFields )
            {
                bool updatable = true;
                // Blob and Clob fields are not compared, nor are columns that are not both
                // readable and writable or that opt out of conflict detection.
                if ( f.FieldType == FieldType.Blob || f.FieldType == FieldType.Clob )
                {
                    updatable = false;
                }
                else
                {
                    // The column is used without a null check, so each retrieved non-LOB field
                    // needs a column in the base template.
                    Column col = viewTemplate.GetColumn( f, this );
                    updatable = col.IsReadable && col.IsWritable && !col.NoConflictDetection;
                }
                if ( updatable )
                {
                    fields.Add( f );
                }
            }

            // Fetch returns null when the row is no longer found, which counts as a conflict with
            // an empty member list.
            availValues = t.Fetch( row, fields );

            // the row may have been deleted or moved
            bool isMissing = availValues == null;

            List<MemberChangeConflict> memberConflictList = new List<MemberChangeConflict>();

            if ( !isMissing )
            {
                foreach ( var availValue in availValues )
                {
                    Field f = availValue.Key;
                    object dbValue = availValue.Value;

                    bool validate = true;
                    bool conflict = false;

                    // do not count unmodified fields
                    if ( Options.UpdateModifiedColumnsOnly )
                    {
                        // With UpdateModifiedColumnsOnly, only fields changed locally are
                        // compared; otherwise every fetched field is.
                        validate = row.IsFieldModified( f );
                    }

                    if ( validate )
                    {
                        conflict = row.IsFieldValueConflicted( f, dbValue );
                    }
                    
                    if ( conflict )
                    {
                        var tempViewTemplate = row.BaseViewTemplate;
                        var tempColumn = tempViewTemplate.GetColumn( f, this );
                        var memberConflict = new MemberChangeConflict( row, tempColumn, dbValue );
                        memberConflictList.Add( memberConflict );
                    }
                }
            }

            // One ObjectChangeConflict per row, listing every differing field, or none at all for
            // a missing row.
            if ( isMissing || memberConflictList.Count > 0 )
            {
                ObjectChangeConflict conflict = new ObjectChangeConflict( row, memberConflictList );
                conflictInfo.Add( conflict );

                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Updates the database.
        /// </summary>
        /// <param name="simulateOnly">Set to true to simulate updating the database without actually modifying the data.</param>
        /// <param name="failInfo">Failed updates are placed in this list.</param>
        /// <param name="conflictInfo">Conflicted updates are placed in this list.</param>
        bool UpdateRow( DataObject row, Session session, bool simulateOnly,
            IList<DataObjectErrorInfo> failInfo, IList<ObjectChangeConflict> conflictInfo,
            bool isFirstPass )
        {
            // Writes one row according to its state: delete for Deleted or auto-delete-flagged
            // rows, insert for New, update for Modified, or for Unmodified when
            // UpdateModifiedColumnsOnly is off. Conversion errors and non-OK return codes become
            // failInfo entries and make the result false; on success the row's tracking id is
            // refreshed and its values may be re-read.
            bool ret = true;

            View view = row.BaseView;
            ViewTemplate viewTemplate = row.BaseViewTemplate;
            // The back-end file handle comes from the base view for this session; its ReturnCode
            // after each operation decides success.
            File file = view.GetDaltavoFile( session );

            ICollection<LorvaVel.Field> daltavoFields = null;

            // Collects one reason per field that failed conversion; a later failure for the same
            // field replaces the earlier one.
            Dictionary<Field, BasicValidationError> invalidValueList = new Dictionary<Field, BasicValidationError>();

            if ( ret )
            {
                bool updateSucessful = false;
                bool updateAttempted = false;
                bool positivelyConflicted = false;
                if ( row.State == DataObjectState.Deleted || row.MarkedForAutoDelete )
                {
                    // The flag is cleared before the delete, so a cascaded row is only deleted
                    // once even if the call fails.
                    row.MarkedForAutoDelete = false;
                    if ( simulateOnly )
                    {
                        Logger.Logging.Info( "Simulating DELETE of", row );
                    }
                    else
                    {
                        Logger.Logging.Info( "Attempting DELETE of", row );
                    }

                    updateAttempted = true;

                    // Rows in templates that use row identity are deleted by id; others by a
                    // condition built from the original primary-key values, so keys edited in
                    // memory still find the stored row.
                    if ( viewTemplate.UseRowIdentity( this ) )
                    {
                        file.Delete( row.ID, simulateOnly );
                    }
                    else
                    {
                        LorvaVel.Field[] conditions = view.GetDataObjectPrimaryKeyOriginalValuesAsDaltavoFields( row, session );
                        file.Delete( conditions, "", true, simulateOnly );
                    }

                    bool successful = Successful( file );
                    if ( successful )
                    {
                        Logger.Logging.Info( "DELETE was successful" );
                    }
                    else
                    {
                        Logger.Logging.Error( "DELETE failed" );
                    }

                    if ( !( simulateOnly ) )
                    {
                        if ( successful )
                        {
                            // mark as new
                            row.TrackingContextState = DataObjectState.New;
                            // After a real delete the row is marked New and detached, so it leaves
                            // the tracker.
                            this.Detach( row ); // no longer tracked
                        }
                    }
                }
                else if ( row.State == DataObjectState.New )
                {
                    if ( simulateOnly )
                    {
                        Logger.Logging.Info( "Simulating INSERT of", row );
                    }
                    else
                    {
                        Logger.Logging.Info( "Attempting INSERT of", row );
                    }

                    List<LorvaVel.Field> tempDaltavoFieldsForValidation = new List<LorvaVel.Field>();

                    foreach ( Column col in viewTemplate.GetAllColumns( this ) )
                    {
                        // Read-only columns are never sent on insert.
                        if ( !col.IsWritable )
                        {
                            continue;
                        }

                        Field f = col.Field;

                        object val = row.GetValue( f );

                        // skip null objects, they should have default values in the data dictionary
                        // so that those default values can be picked by LorvaVel.
                        if ( val != null )
                        {
                            // Each value is converted for the back end; with
                            // PerformBasicDataValidation on, a bad value throws
                            // FieldValidationFailException, which is recorded per field and blocks
                            // the insert, while conversion goes on so every bad field is reported
                            // together.
                            try
                            {
                                LorvaVel.Field daltavoField = f.ToDaltavoTableField( file, session, val, Options.PerformBasicDataValidation );
                                tempDaltavoFieldsForValidation.Add( daltavoField );
                            }
                            catch ( Field.FieldValidationFailException ex )
                            {
                                invalidValueList[ f ] = ex.Reason;
                                ret = false;
                            }
                        }
                    }

                    if ( ret )
                    {
                        updateAttempted = true;
                        // The returned id is kept only for row-identity templates; other rows are
                        // identified by their key values from then on.
                        long genId = file.Insert( tempDaltavoFieldsForValidation.ToArray(), true, simulateOnly );

                        // save for later (in case of error)
                        daltavoFields = tempDaltavoFieldsForValidation;

                        bool successful = Successful( file );
                        if ( successful )
                        {
                            Logger.Logging.Info( "INSERT was successful" );
                        }
                        else
                        {
                            Logger.Logging.Error( "INSERT failed" );
                        }
                        if ( !simulateOnly )
                        {
                            // update modified info
                            // update id
                            if ( successful )
                            {
                                if ( viewTemplate.UseRowIdentity( this ) ) // no primary key and no unique index
                                {
                                    row.ID = genId;
                                }
                                else
                                {
                                    row.HasIdentity = false;
                                }
                                row.TrackingContextState = DataObjectState.Unmodified;

                                updateSucessful = true;
                                // Set only by a successful real write, and it is what triggers the
                                // tracking refresh at the end.
                                positivelyConflicted = true;
                            }
                        }
                    }
                }
                else if ( row.State == DataObjectState.Modified || 
                    ( row.State == DataObjectState.Unmodified && !Options.UpdateModifiedColumnsOnly ) )
                {
                    if ( simulateOnly )
                    {
                        Logger.Logging.Info( "Simulating UPDATE of", row );
                    }
                    else
                    {
                        Logger.Logging.Info( "Attempting UPDATE of", row );
                    }

                    // iterate all writable columns in a ViewTemplate.
                    if ( ret )
                    {
                        List<LorvaVel.Field> tempDaltavoFields = new List<LorvaVel.Field>();

                        Field[] updatedFields;
                        // Only changed fields are sent, except on the first walk with
                        // UpdateModifiedColumnsOnly off, which sends every available field.
                        // Example: with the option off, walk 1 writes all available fields and
                        // walk 2 writes only fields changed since.
                        if ( Options.UpdateModifiedColumnsOnly || !isFirstPass )
                        {
                            updatedFields = row.ModifiedFields;
                        }
                        else
                        {
                            updatedFields = row.AvailableFields;
                        }

                        foreach ( Field f in updatedFields )
                        {
                            Column mapping = viewTemplate.GetColumn( f, this );
                            // skip readonly columns
                            if ( !mapping.IsWritable )
                            {
                                // Read-only columns are skipped even when they are modified.
                                continue;
                            }

                            object val = row.GetValue( f );

                            {
                                try
                                {
                                    LorvaVel.Field daltavoField = f.ToDaltavoTableField( file, session, val, Options.PerformBasicDataValidation );
                                    tempDaltavoFields.Add( daltavoField );
                                }
                                catch ( Field.FieldValidationFailException ex )
                                {
                                    invalidValueList[ f ] = ex.Reason;
                                    ret = false;
                                }
                            }
                        }

                        if ( ret )
                        {
                            updateAttempted = true;

                            if ( viewTemplate.UseRowIdentity(this) ) // no primary key and no unique index
                            {
                                file.Update( tempDaltavoFields.ToArray(), row.ID, simulateOnly );
                            }
                            else
                            {
                                LorvaVel.Field[] conditions = view.GetDataObjectPrimaryKeyOriginalValuesAsDaltavoFields( row, session );
                                file.Update( tempDaltavoFields.ToArray(), conditions, true, simulateOnly );
                            }

                            // save for later (in case of error)
                            daltavoFields = tempDaltavoFields;

                            bool successful = Successful( file );
                            if ( successful )
                            {
                                Logger.Logging.Info( "UPDATE was successful" );
                            }
                            else
                            {
                                Logger.Logging.Error( "UPDATE failed" );
                            }
                            if ( !simulateOnly )
                            {
                                //
                                // update successful
                                //
                                if ( successful )
                                {
                            row.TrackingContextState = DataObjectState.Unmodified;
                                    updateSucessful = true;
                                    positivelyConflicted = true;
                                }
                            }
                        }
                    }
                }

                // Conversion errors take precedence: the row's error lists every bad field, and no
                // back-end result is checked.
                if ( invalidValueList.Count > 0 )
                {
                    ret = false;
                    DataObjectErrorInfo failed = new DataObjectErrorInfo( row, invalidValueList );
                    failInfo.Add( failed );
                }
                else
                {
                    if ( updateAttempted && !Successful( file ) )
                    {
                        // A simulated operation answered with code NR is not reported; every other
                        // non-OK code is, together with the fields that were sent.
                        if ( !simulateOnly || file.ReturnCode != "NR" ) // could simulate not found
                        {
                            ret = false;
                            DataObjectErrorInfo failed;
                            failed = new DataObjectErrorInfo( file.ReturnCode, row, file.Messages, daltavoFields );

                            failInfo.Add( failed );
                        }
                    }
                    // otherwise the operation was successful
                    else
                    {
                        if ( positivelyConflicted )
                        {
                            // After an insert or a key change the tracking identity may differ;
                            // the tracker entry moves to the new id, or is dropped if the new id
                            // is Empty. Example: a new row tracked under temporary id 3 is
                            // re-keyed under the identity built from its generated row id.
                            TrackingIdentity newID = row.GenerateTrackingIdentity();
                            if ( newID != row.TrackingID )
                            {
                                tracker.Remove( row.TrackingID );
                                row.TrackingID = newID;
                                if ( newID != TrackingIdentity.Empty )
                                {
                                    tracker[ newID ] = row;
                                }
                            }

                            if ( updateSucessful && Options.UpdateLocalValuesAfterSubmitChanges )
                            {
                                // A null field list is passed to Fetch, and each returned pair
                                // overwrites the local value, so values set by the back end become
                                // visible locally.
                                IDictionary<Field, object> fetchResult = view.Fetch( row, null );
                                if ( fetchResult != null )
                                {
                                    foreach ( var fieldToValuePair in fetchResult )
                                        row.SetValue( fieldToValuePair.Key, fieldToValuePair.Value, true );
                                }
                            }

                        }
                    }
                }
            }

            return ret;
        }

        protected internal void UpdateMultiple<T>( View view, IEnumerable<Column<T>> columns, 
            object[] keyValues, object deleteCond, T row, bool delete ) where T : DataObject
        {
            // Bulk change outside the tracker: updates the given columns, with values taken from
            // row, or deletes rows, matching the key values and, for a delete, an optional
            // condition. It commits at once unless a manual transaction is open.
            using ( SessionHandle handle = GetSession( this, true ))
            {
                Session session = ( Session )handle;
                File file = view.GetDaltavoFile( session );
                List<LorvaVel.Field> kv = new List<LorvaVel.Field>();

                // A null columns sequence sends no values.
                if ( columns != null )
                    foreach ( Column c in columns )
                    {
                        Field f = c.Field;
                        object val = row.GetValue( f );
                        LorvaVel.Field daltavoField = f.ToDaltavoTableField( file, session, val );
                        kv.Add( daltavoField );
                    }

                List<LorvaVel.Field> ic = new List<LorvaVel.Field>();

                if ( keyValues != null )
                {
                    Field[] keys = view.Template.KeyFields;
                    // keyValues align by position with the template's KeyFields; more values than
                    // key fields throws IndexOutOfRangeException.
                    for ( int i = 0; i < keyValues.Length; ++i )
                    {
                        Field key = keys[ i ];
                        object val = keyValues[ i ];
                        LorvaVel.Field daltavoField = key.ToDaltavoTableField( file, session, val );
                        ic.Add( daltavoField );
                    }
                }

                if ( delete )
                {
                    // deleteCond may be a BooleanExpression, rendered by GetString, or a raw
                    // string; anything else, including null, deletes with an empty condition.
                    string condition = "";
                    if ( deleteCond is BooleanExpression<T> )
                    {
                        condition = ( (BooleanExpression<T>)deleteCond ).GetString();
                    }
                    else if ( deleteCond is string )
                    {
                        condition = (string)deleteCond;
                    }
                    try
                    {
                        file.Delete( ic.ToArray(), condition, false, false );
                    }
                    catch ( WhereClauseException ex )
                    {
                        // The back end's where-clause error is rethrown as
                        // WhereClauseSyntaxErrorException carrying the same message.
                        throw new WhereClauseSyntaxErrorException( ex.Message );
                    }
                }
                else
                {
                    file.Update( kv.ToArray(), ic.ToArray(), false, false );
                }

                // ExceptionHelper is given the file and the DataUpdateException type; if it
                // throws, the commit below is skipped.
                ExceptionHelper.ThrowOnFail( file, typeof( DataUpdateException ) );

                if ( IsTransactionSupported )
                {
                    if ( !RootData.IsInTransaction )
                    {
                        Logger.Logging.Info( "COMMIT changes" );
                        try
                        {
                            session.Commit();
                        }
                        catch ( Exception ex )
                        {
                            Logger.Logging.Error( "COMMIT failed", ex.Message );
                            throw;
                        }
                    }
                    else
                    {
                        Logger.Logging.Info( "Changes not committed yet", "-", "manual transaction in progress" );
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the return code is successful.
        /// </summary>
        /// <param name="file">The file holding the return code.</param>
        /// <returns>True if the return code is OK.</returns>
        bool Successful( File file )
        {
            // Only the exact code OK counts as success.
            return file.ReturnCode == "OK";
        }


        /// <summary>
        /// Releases resources used by the context.
        /// </summary>
        public void Dispose()
        {
            // Dispose must run on the owning thread; only the root disconnects, so disposing a
            // snapshot leaves the shared session open, and tracking is turned off in both cases.
            VerifyThread();
            if ( IsRootContext )
            {
                Disconnect();
            }

            tracker = null;
        }

        internal SessionHandle GetSession( object requester, bool requireConnected )
        {
            // Returns the single session stored in RootContextData. Without one, requireConnected
            // true throws NotConnectedException, while false acquires a temporary session from the
            // pool and stores it, so later calls reuse it.
            if ( RootData.Session == null )
            {
                if(requireConnected)
                {
                    throw new NotConnectedException();
                }
                RootData.Session = ConnectionPool.Current.AcquireTemporary( this );
            }
            return RootData.Session;
        }

        void StartTracking( DataObject row )
        {
            if ( ObjectTrackingEnabled )
            {
                if ( row.TrackingID != TrackingIdentity.Empty )
                {
                    throw new InvalidOperationException( Res.Text( "The object is already attached to a context. You have to detach from the context first." ));
                }

                TrackingIdentity trackingID;
                // New rows get the next temporary id, e.g. 1, 2, 3 in attach order after a Clear;
                // stored rows get an id built from their identity.
                if ( row.IsNew ) // new and not yet tracked 
                {
                    trackingID = new TrackingIdentity( nextTemporaryID++ );
                }
                else
                {
                    trackingID = row.GenerateTrackingIdentity();
                }

                // An Empty id leaves the row untracked, without error.
                if ( trackingID != TrackingIdentity.Empty )
                {
                    // A stored row with a row identity can't be tracked when the context is set to
                    // AlwaysUsePrimaryKey.
                    if ( !row.IsNew && row.HasIdentity )
                    {
                        if ( this.Options.RowIdentityType == RowIdentityType.AlwaysUsePrimaryKey )
                        {
                            throw new ObjectContextMismatchedIdentitySystemException();
                        }
                    }

                    row.TrackingID = trackingID;
                    // Dictionary.Add throws ArgumentException if another row already holds this
                    // id, e.g. the same stored record attached twice as two objects.
                    tracker.Add( trackingID, row );
                }
            }

        }

        // should not be called directly
        void StopTracking( DataObject row )
        {
            // Does nothing with tracking off, so the row's TrackingID stays as it was.
            if ( tracker != null )
            {
                tracker.Remove( row.TrackingID );
                row.TrackingID = TrackingIdentity.Empty;
            }
        }
    }
}
