using LorvaVel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using System.Windows.Forms;
using LorvaVel.EntityModel.UI;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// A typed context that bundles various objects of the entity model.
    /// </summary>
    /// <typeparam name="T">The type that contains localized strings for the context.</typeparam>
    /// <typeparam name="U">The type that contains the data model (tables and their relations) for the context.</typeparam>
    /// <typeparam name="V">The type that specifies the values that can be used for the Language property specified in the context's connection settings (implemented as an enum).</typeparam>
    public abstract class Context<T, U, V> : Context
        where T : CultureSpecific, new()
        where U : DataSet, new()
        where V : struct
    {
        /// <summary>
        /// The localized strings object.
        /// </summary>
        public new T Localized { get { return (T)(object)base.Localized; } }
        /// <summary>
        /// The dataset (tables and relations) object.
        /// </summary>
        public new U DataSet { get { return (U)(object)base.DataSet; } }
        /// <summary>
        /// Instance of the connection settings object.
        /// </summary>
        public new ContextConnectionSettings<V> Settings { get { return (ContextConnectionSettings<V>)(object)Properties; } }

        /// <summary>
        /// Creates derivative context that shares sessions and connections with the source context.
        /// <para/>NOTE: Contexts are expensive to create. They are also "context-based" not "thread-based", so using different contexts for different threads can result in deadlocks. So try to only create contexts when you really have to.
        /// </summary>
        /// <param name="context">Reference to the source context.</param>
        /// <param name="objectTrackingEnabled">Specifies whether or not the context will track new/changed objects. Note: this must be specified here because it can only be changed at the root-context level.</param>
        public Context(Context context, bool objectTrackingEnabled)
            : base(context, objectTrackingEnabled)
        {
        }

        /// <summary>
        /// Creates a root Context.
        /// </summary>
        /// <param name="objectTrackingEnabled">Specifies whether or not the context will track new/changed objects.</param>
        public Context(bool objectTrackingEnabled)
            : base(null, objectTrackingEnabled)
        {
        }
        protected override CultureSpecific CreateCultureSpecific()
        {
            CultureSpecific t = new T();
            t.Initialize(this);
            return t;
        }
        protected override DataSet CreateDataSet()
        {
            DataSet u = new U();
            u.Context = this;
            return u;
        }
    }

    class RootContextData
    {
        internal readonly int ThreadId;
        internal readonly ContextConnectionSettings Properties;
        /// <summary>
        /// Caches system variable values per root context, so derived contexts sharing this data
        /// see the same cached values.
        /// </summary>
        internal readonly Dictionary<string, object> SysVarCache = new Dictionary<string, object>();
        internal readonly CultureSpecific CultureSpecific;
        internal readonly DaltavoServices DaltavoServices;
        internal readonly IbmServices IbmServices;

        internal SessionHandle Session;
        internal bool IsInTransaction;

        internal RootContextData(ContextConnectionSettings properties, CultureSpecific cultureSpecific, DaltavoServices daltavoServices, IbmServices ibmServices)
        {
            Properties = properties;
            // Records the creating thread so the root data can later be compared against the
            // thread that uses it.
            ThreadId = Thread.CurrentThread.ManagedThreadId;
            CultureSpecific = cultureSpecific;
            this.DaltavoServices = daltavoServices;
            this.IbmServices = ibmServices;
        }
    }

    /// <summary>
    /// Abstract type for the connection settings of a context.
    /// </summary>
    public abstract class ContextConnectionSettings
    {
        /// <summary>
        /// Specifies the IBM system name (from your *SYSVAL).
        /// </summary>
        public string Server { get { return server; } set { VerifyNotConnected(); server = value; } }
        /// <summary>
        /// Specifies the "partition"; you can access multiple ones on the server if you have more than one. It's a sub-section of your account on the host.
        /// </summary>
        public string Partition { get { return partition; } set { VerifyNotConnected(); partition = value; } }
        /// <summary>
        /// Specifies the host port number on which the server is listening for TCP/IP connections.
        /// </summary>
        public int PortNumber { get { return portNumber; } set { VerifyNotConnected(); portNumber = value; } }
        /// <summary>
        /// The user name used to to login to the host system.
        /// </summary>
        public string UserName { get { return userName; } set { VerifyNotConnected(); userName = value; } }
        /// <summary>
        /// If true, the Kerberos security protocol is used to establish a connection to the host system instead of the usual certificate-based method. This requires that the system configurations on both sides are setup to support Kerberos security.
        /// </summary>
        public bool UseKerberos { get { return useKerberos; } set { VerifyNotConnected(); useKerberos = value; } }
        internal abstract int LanguageNo { get; set; }
        internal Lang Language
        {
            get
            {
                // LanguageNo comes from the enum value, so each distinct number is resolved
                // through Context.GetLanguage once and then cached in langMap, including a null
                // result, which is re-thrown as InvalidOrNoLanguageException on every access.
                int n = LanguageNo;
                Lang l;
                if (!langMap.TryGetValue(n, out l))
                {
                    l = Context.GetLanguage(n);
                    langMap.Add(n, l);
                }
                if (l == null)
                    throw new InvalidOrNoLanguageException();
                return l;
            }
        }
        internal string LanguageCode { get { var l = Language; return l.DaltavoLanguageCode; } }

        /// <summary>
        /// An object that contains additional connection settings. You should only work with these settings directly if you need more direct control (sort of a "noobs go no further" sort of thing). See their respective documentation for more information.
        /// </summary>
        public AdvancedSettings AdvancedSettings { get { return advancedSettings; } }

        internal Context Context { get { return owner; } }

        string server = "";
        string partition = "";
        int portNumber;
        string userName = "";
        bool useKerberos;
        Dictionary<int, Lang> langMap = new Dictionary<int, Lang>();
        readonly AdvancedSettings advancedSettings;
        readonly Context owner;
        internal ContextConnectionSettings(Context owner)
        {
            this.owner = owner;
            advancedSettings = new AdvancedSettings(owner);
        }
        /// <summary>
        /// Copies the connection settings into a host session; this must run before connecting,
        /// since setters elsewhere refuse changes once connected.
        /// </summary>
        internal void Apply(Session session)
        {
            session.ComputerName = Server;
            session.PortNumber = PortNumber;
            session.Partition = Partition;
            // Language throws before ever returning null, so the null check after it never fires;
            // the code page then sets the encoding and whether the language is double-byte.
            var lang = Language;
            if (lang == null)
                throw new InvalidOrNoLanguageException();
            session.LanguageCode = lang.DaltavoLanguageCode;
            session.LanguageEncoding = Encoding.GetEncoding(lang.CodePage);
            session.LanguageIsDBCS = !session.LanguageEncoding.IsSingleByte;
            AdvancedSettings.Apply(session);
        }
        protected void VerifyNotConnected() { Context.VerifyNotConnected(); }
        public override string ToString()
        {
            // This string acts as a key for comparing connection settings: text parts are trimmed
            // and lower-cased and joined with "$", e.g. "host$8000$p1$eng$user$False$@0@1*JOB...".
            // It reads Language, so it throws when no valid language is set.
            string[] a = {
                Server.Trim().ToLowerInvariant(),
                PortNumber.ToString(),
                Partition.Trim().ToLowerInvariant(),
                LanguageCode.Trim().ToLowerInvariant(),
                UserName.Trim().ToLowerInvariant(),
                UseKerberos.ToString(),
                AdvancedSettings.ToString()
            };
            return String.Join("$", a);
        }
    }

    /// <summary>
    /// Typed class for the connection settings of a context. This also handles the "language no" for you, so you don't have to set it.
    /// </summary>
    /// <typeparam name="T">The an enum type that specifies the language used on the host system (which language to run programs in).</typeparam>
    public class ContextConnectionSettings<T> : ContextConnectionSettings
        where T : struct
    {
        /// <summary>
        /// The language used on the host system (which language to run programs in).
        /// </summary>
        public T Language { get { return language; } set { VerifyNotConnected(); language = value; } }
        internal override int LanguageNo
        {
            // The double cast through object is needed because a generic struct T cannot be cast
            // to int directly; it throws InvalidCastException unless T is an enum whose underlying
            // type is int.
            get { return (int)(object)Language; }
            set { Language = (T)(object)value; }
        }

        T language = default(T);
        public ContextConnectionSettings(Context owner) : base(owner) { }
    }

    struct TrackingIdentity
    {
        /// <summary>
        /// Empty has a null type and id long.MinValue, so it reads as a temporary id; a temporary
        /// identity built with long.MinValue is equal to Empty.
        /// </summary>
        public static readonly TrackingIdentity Empty = new TrackingIdentity(null, long.MinValue);

        Type type;
        long id;

        string pk;

        public Type Container { get { return type; } }
        public bool IsTemporaryID { get { return this.type == null; } }
        public long ID { get { return this.id; } }
        public string PrimaryKeysAsID { get { return this.pk; } }
        public bool IsUsingPrimaryKeysAsID { get { return this.pk != null; } }

        public TrackingIdentity(Type type, long id)
        {
            this.type = type;
            this.id = id;

            this.pk = null;
        }
        public TrackingIdentity(long temporaryID)
            : this(null, temporaryID)
        {
        }
        public TrackingIdentity(Type type, string strID)
        {
            this.type = type;
            this.id = long.MinValue;

            this.pk = strID;
        }

        public override bool Equals(object obj)
        {
            bool result = false;

            if (obj is TrackingIdentity)
            {
                TrackingIdentity other = (TrackingIdentity)obj;
                // Two identities are equal only when container type, numeric id and primary-key
                // string all match, so a temporary id (null type) never equals a typed id with the
                // same number.
                result = this.type == other.type && this.id == other.id && this.pk == other.pk;
            }

            return result;
        }

        public override int GetHashCode()
        {
            // Hashing only on id means every identity built with a primary-key string has the same
            // hash (long.MinValue), so those all fall into one bucket; Equals still separates them
            // by type and pk.
            return this.id.GetHashCode(); // can't use type.GetHashCode(), cause it's platform dependent. won't have the same result in each computer.. we need the same result across all systems.
        }
        public static bool operator ==(TrackingIdentity o1, TrackingIdentity o2)
        {
            return o1.Equals(o2);
        }
        public static bool operator !=(TrackingIdentity o1, TrackingIdentity o2)
        {
            return !o1.Equals(o2);
        }

        public void Serialize(SerializationContext sc, BinaryWriter writer)
        {
            sc.WriteType(this.Container, writer);
            // The bool written here tells Deserialize whether a string or an Int64 follows, so the
            // two must keep the same order of writes and reads.
            writer.Write(this.IsUsingPrimaryKeysAsID);
            if (IsUsingPrimaryKeysAsID)
                writer.Write(this.PrimaryKeysAsID);
            else
                writer.Write(this.ID);
        }
        public static TrackingIdentity Deserialize(SerializationContext sc, BinaryReader reader)
        {
            TrackingIdentity trackingID;

            Type type = sc.ReadType(reader);
            bool hasPrimaryKeys = reader.ReadBoolean();
            string pk = null;
            long id = 0;
            if (hasPrimaryKeys)
                pk = reader.ReadString();
            else
                id = reader.ReadInt64();

            // A null type from the stream always rebuilds a temporary identity from the numeric
            // id; a string key stored with a null type is dropped in that case.
            if (type != null)
            {
                if (pk != null)
                    trackingID = new TrackingIdentity(type, pk);
                else
                    trackingID = new TrackingIdentity(type, id);
            }
            else
                trackingID = new TrackingIdentity(id);

            return trackingID;
        }
    }

    /// <summary>
    /// Object that contains additional connection settings (if more direct control is needed). See their respective documentation for more information.
    /// </summary>
    public class AdvancedSettings
    {
        /// <summary>
        /// Sets the TCP_NODELAY socket option, which is by default enabled. Disables the Nagle algorithm (which, due to concatenation of multiple send requests, can lead to a delayed completion of the send operation). 
        /// </summary>
        public bool TCPNoDelayEnabled { get; set; }
        /// <summary>
        /// Enables support for IPv6 network transfer.
        /// </summary>
        public bool IPv6Enabled { get; set; }
        /// <summary>
        /// Whether or not to use commitment control on the host. The program could fail due to file locking if a previous commitment isn't explicitly committed or rolled back. This should be true mostly all the time.
        /// </summary>
        public bool CommitmentControlOnServer { get; set; }
        /// <summary>
        /// Arguments that can be used to influence the execution of a program.
        /// </summary>
        public string XRunExceptionalArguments { get; set; }
        /// <summary>
        /// The shared file lock character. Default is 'Z'.
        /// </summary>
        public char DivertLocks { get; set; }
        /// <summary>
        /// The job's priority of execution/scheduling. Rounded to whole numbers between 1 and 41.
        /// </summary>
        public int JobPriorityExecution { get; set; }
        /// <summary>
        /// The job's table for client-to-host character translation.
        /// </summary>
        public string ClientToServerTranslationTable { get; set; }
        /// <summary>
        /// The job's table for host-to-client character translation.
        /// </summary>
        public string ServerToClientTranslationTable { get; set; }
        /// <summary>
        /// The translation character for the dollar sign. Default is '$'.
        /// </summary>
        public char DollarSign { get; set; }
        /// <summary>
        /// The translation character for the hash sign. Default is '#'.
        /// </summary>
        public char HashSign { get; set; }
        /// <summary>
        /// The translation character for the at sign. Default is '@'.
        /// </summary>
        public char AtSign { get; set; }
        /// <summary>
        /// The log-stamp name. Used for request documentation/auditing. Default is "LorvaVel".
        /// </summary>
        public string LogStampFunctionName { get; set; }
        internal Context Context { get { return owner; } }

        private readonly Context owner;
        public AdvancedSettings(Context owner)
        {
            this.owner = owner;
            TCPNoDelayEnabled = true;
            IPv6Enabled = false;
            LogStampFunctionName = "LorvaVel";
            JobPriorityExecution = 20;
            ServerToClientTranslationTable = "*JOB";
            ClientToServerTranslationTable = "*JOB";
            AtSign = '@';
            CommitmentControlOnServer = true;
            DivertLocks = 'Z';
            DollarSign = '$';
            HashSign = '#';
            XRunExceptionalArguments = "";
        }
        private void VerifyNotConnected() { Context.VerifyNotConnected(); }
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            var vs = new object[] {
                AtSign,
                ClientToServerTranslationTable,
                CommitmentControlOnServer,
                DivertLocks,
                DollarSign,
                HashSign,
                IPv6Enabled,
                JobPriorityExecution,
                LogStampFunctionName,
                ServerToClientTranslationTable,
                TCPNoDelayEnabled,
                XRunExceptionalArguments
            };
            // Each value is appended as "@", its index, then its own ToString, e.g.
            // "@0@@1*JOB@2True"; the branch results above the Append are never used, so only v
            // itself ends up in the string.
            for (int i = 0; i < vs.Length; i++)
            {
                object v = vs[i];
                if (v is bool) { bool value = (bool)v; }
                else if (v is LogLevel) { var value = ((LogLevel)v).ToString(); }
                else { string value = v.ToString(); }
                s.Append("@"); s.Append(i); s.Append(v);
            }
            return s.ToString();
        }

        internal void Apply(Session session)
        {
            session.AtSign = AtSign;
            session.CtoSTranslationTable = ClientToServerTranslationTable;
            session.CommitmentControlOnServer = CommitmentControlOnServer;
            session.DivertLocks = DivertLocks;
            session.DollarSign = DollarSign;
            session.HashSign = HashSign;
            session.IPv6Enabled = IPv6Enabled;
            session.PriorityExecution = JobPriorityExecution;
            session.LogStampFunctionName = LogStampFunctionName;
            session.StoCTranslationTable = ServerToClientTranslationTable;
            session.TCP_NODELAYEnabled = TCPNoDelayEnabled;
            session.XRunExceptionalArguments = XRunExceptionalArguments;

            // Logging is changed on the session only when a level was chosen on the context;
            // Unknown leaves the session default alone, and any level without a case here falls
            // back to Emergency.
            LorvaVel.LogLevel level = LorvaVel.LogLevel.Emergency; // set to some default value
            if (Context.commLogLevel != LogLevel.Unknown)
            {
                switch (Context.commLogLevel)
                {
                    case LogLevel.Alert: level = LorvaVel.LogLevel.Alert; break;
                    case LogLevel.Always: level = LorvaVel.LogLevel.Always; break;
                    case LogLevel.Critical: level = LorvaVel.LogLevel.Critical; break;
                    case LogLevel.Debug: level = LorvaVel.LogLevel.Debug; break;
                    case LogLevel.Emergency: level = LorvaVel.LogLevel.Emergency; break;
                    case LogLevel.Error: level = LorvaVel.LogLevel.Error; break;
                    case LogLevel.Information: level = LorvaVel.LogLevel.Information; break;
                    case LogLevel.Notice: level = LorvaVel.LogLevel.Notice; break;
                    case LogLevel.Warning: level = LorvaVel.LogLevel.Warning; break;
                }
                session.SetLoggingLevel(level);
            }
        }
    }

    /// <summary>
    /// Contains references to the DataObjects that are locked. Also used by helper functions in the DataObject to prevent returning the same data when you're already working with something. Cleared at commit and rollback.
    /// </summary>
    public class ObjectReferenceStore : List<DataObject>
    {
        public ObjectReferenceStore() : base() { }
    }

    /// <summary>
    /// Encapsulates information about a field in the dictionary. Properties return the same information that you'd might normally see when F1-ing a field.
    /// </summary>
    public struct ContextField : IDynamicResource
    {
        readonly internal CultureSpecific owner;
        readonly internal Field field;
        internal ContextField(CultureSpecific owner, Field field)
        {
            this.owner = owner;
            this.field = field;
        }
        /// <summary>
        /// Each field owns six consecutive resource slots starting at ResourceId: label, three
        /// headings, help text, description; for ResourceId 100, Heading2 reads slot 102. A
        /// negative ResourceId means no resources and yields "".
        /// </summary>
        string GetResource(int localId)
        {
            string val = "";
            if (field.ResourceId >= 0)
                val = owner[field.ResourceId + localId, this];
            return val;
        }

        /// <summary>
        /// The field's label.
        /// </summary>
        public string Label { get { return GetResource(0); } }
        /// <summary>
        /// The field's first column heading.
        /// </summary>
        public string Heading1 { get { return GetResource(1); } }
        /// <summary>
        /// The field's second column heading.
        /// </summary>
        public string Heading2 { get { return GetResource(2); } }
        /// <summary>
        /// The field's third column heading.
        /// </summary>
        public string Heading3 { get { return GetResource(3); } }
        /// <summary>
        /// The field's help text.
        /// </summary>
        public string HelpText { get { return GetResource(4); } }
        /// <summary>
        /// The field's description.
        /// </summary>
        public string Description { get { return GetResource(5); } }

        int IDynamicResource.ResourceId { get { return field.ResourceId; } }
        IDictionary<int, string[]> IDynamicResource.Retrieve(Context context, params IDynamicResource[] objects)
        {
            // Fetches labels, headings, help and description for many fields in one host call to
            // LOSY056; the result maps each field's ResourceId to its six strings in slot order.
            var resourceHash = new Dictionary<int, string[]>();

            using (SessionHandle sh = context.GetSession(this, true))
            {
                LNUtil util = new LNUtil((Session)sh);
                LorvaVel.Function fun = util.Function("LOSY056");
                LNField<string> NAME_FLD = util.Field<string>("NAME_FLD", FieldType.Alpha, 10, false);
                LNField<string> TYPE_FLD = util.Field<string>("TYPE_FLD", FieldType.Alpha, 1, false);
                LNField<int> LENG_FLD = util.Field<int>("LENG_FLD", FieldType.Signed, 7, 0);
                LNField<int> DECP_FLD = util.Field<int>("DECP_FLD", FieldType.Signed, 3, 0);
                LNField<string> DESC_FLD = util.Field<string>("DESC_FLD", FieldType.Alpha, 40, true);
                LNField<string> REFF_FLD = util.Field<string>("REFF_FLD", FieldType.Alpha, 10, false);
                LNField<string> EDIT_FLD = util.Field<string>("EDIT_FLD", FieldType.Alpha, 20, true);
                LNField<string> DEFL_FLD = util.Field<string>("DEFL_FLD", FieldType.Alpha, 20, true);
                LNField<string> LABL_FLD = util.Field<string>("LABL_FLD", FieldType.Alpha, 15, true);
                LNField<string> COL1_FLD = util.Field<string>("COL1_FLD", FieldType.Alpha, 20, true);
                LNField<string> COL2_FLD = util.Field<string>("COL2_FLD", FieldType.Alpha, 20, true);
                LNField<string> COL3_FLD = util.Field<string>("COL3_FLD", FieldType.Alpha, 20, true);
                LNField<string> INPA_FLD = util.Field<string>("INPA_FLD", FieldType.Alpha, 40, true);
                LNField<string> KBSH_FLD = util.Field<string>("KBSH_FLD", FieldType.Alpha, 1, true);
                LNField<string> RETC_FLD = util.Field<string>("RETC_FLD", FieldType.Alpha, 2, false);
                LNField<string> ALL_FLD = util.Field<string>("ALL_FLD", FieldType.Alpha, 1, false);
                LNField<string> DET_FLD = util.Field<string>("DET_FLD", FieldType.Alpha, 1, false);
                LNField<string> RETCODE = util.Field<string>("RETCODE", FieldType.Alpha, 2, false);
                LNField<string> LASTFIELD = util.Field<string>("LASTFIELD", FieldType.Alpha, 10, false);

                LorvaVel.Field[] ioList = {RETC_FLD, NAME_FLD, TYPE_FLD, LENG_FLD, DECP_FLD, DESC_FLD, REFF_FLD};
                LorvaVel.Field[] labelList = {
                        RETC_FLD, NAME_FLD,
                        EDIT_FLD, DEFL_FLD, LABL_FLD, COL1_FLD, COL2_FLD, COL3_FLD, INPA_FLD, KBSH_FLD
                    };
                LorvaVel.Field[] lastList = {
                        RETC_FLD, NAME_FLD,
                        TYPE_FLD, LENG_FLD, DECP_FLD, DESC_FLD, REFF_FLD,
                        EDIT_FLD, DEFL_FLD, LABL_FLD, COL1_FLD, COL2_FLD, COL3_FLD, INPA_FLD, KBSH_FLD
                    };

                LNList inputList = util.List(fun, "LIST_IN", new LorvaVel.Field[] { NAME_FLD });
                inputList.Clear();

                // Each field name is added to the input list, and a six-slot array of empty
                // strings is pre-filled so fields the host doesn't return still resolve to ""
                // rather than missing.
                foreach (var obj in objects)
                {
                    var f = (ContextField)obj;
                    NAME_FLD.Value = f.field.Name;
                    inputList.AddEntry();

                    var arr = new string[6];
                    for (int i = 0; i < arr.Length; i++)
                        arr[i] = "";
                    resourceHash[f.field.ResourceId] = arr;
                }

                LNList ioListOut = util.List(fun, "LIST_OUT1", ioList);
                LNList labelListOut = util.List(fun, "LIST_OUT2", labelList);
                LNList lastListOut = util.List(fun, "LIST_OUT3", lastList);
                ioListOut.Clear();
                labelListOut.Clear();
                lastListOut.Clear();

                ALL_FLD.Value = "N";
                DET_FLD.Value = "A";
                LASTFIELD.Value = "";
                // ALL_FLD "N" asks only for the listed fields, and LASTFIELD starts empty so the
                // host begins from the first entry.
                fun.PassFields(ALL_FLD, DET_FLD, LASTFIELD);
                fun.ReceiveFields(RETCODE, LASTFIELD);

                fun.Call(); // get the label..
                // Any return code other than "OK" fails the whole batch with the host's messages.
                if (fun.ReturnCode != "OK")
                    throw new OperationException(fun.Messages);

                var sess = (Session)sh;

                // Output rows are matched to the requested fields by position, so the host must
                // return them in input order; extra fields past the end of the output list keep
                // their empty strings.
                foreach (var obj in objects)
                {
                    var f = (ContextField)obj;
                    if (!lastListOut.MoveNext())
                        break;

                    // A per-row code other than "OK" leaves that field's slots empty instead of
                    // failing the call.
                    if (RETC_FLD.Value == "OK")
                    {
                        var helpText = sess.FieldDefinition(f.field.Name).HelpText();

                        var arr = resourceHash[f.field.ResourceId];
                        // The order here must follow GetResource's offsets 0 to 5: label, headings
                        // 1 to 3, help text lines joined with CRLF, description.
                        var lastValues = new string[] { LABL_FLD.Value, COL1_FLD.Value, COL2_FLD.Value, COL3_FLD.Value, helpText != null ? String.Join("\r\n", helpText) : "", DESC_FLD.Value };
                        for (int i = 0; i < arr.Length; i++)
                            arr[i] = lastValues[i];
                    }
                }
            }

            return resourceHash;
        }
    }

    /// <summary>
    /// Contains (and triggers) system events that may occur.
    /// </summary>
    public class ContextEvents
    {
        /// <summary>
        /// Triggers before a new object is sent to the database, or an existing object is updated in the database.
        /// </summary>
        public event LockObjectEventHandler LockObjectForUpdate;
        /// <summary>
        /// Triggers after an object is sent to the database and that all rows have been updated. Also applies if an object is deleted from the database.
        /// </summary>
        public event UnlockObjectEventHandler UnlockObjectAfterUpdate;

        /// <summary>
        /// Returns null when no handler is attached, the same as a handler that left Successful
        /// null, which means the object was not locked.
        /// </summary>
        internal bool? InvokeLockObject(object obj, out object lockInfo)
        {
            bool? successful = null;
            lockInfo = null;
            if (LockObjectForUpdate != null)
            {
                LockObjectEventArgs eventArgs = new LockObjectEventArgs(obj);
                LockObjectForUpdate(this, eventArgs);
                successful = eventArgs.Successful;
                lockInfo = eventArgs.Info;
            }
            return successful;
        }

        internal bool InvokeUnlockObject(object obj, object lockInfo)
        {
            // Unlocking counts as successful when no handler is attached.
            bool successful = true; // by default
            if (UnlockObjectAfterUpdate != null)
            {
                UnlockObjectEventArgs eventArgs = new UnlockObjectEventArgs(obj, lockInfo);
                UnlockObjectAfterUpdate(this, eventArgs);
                successful = eventArgs.Successful;
            }
            return successful;
        }
    }

    /// <summary>
    /// Contains information about a LockObjectForUpdate event.
    /// </summary>
    public class LockObjectEventArgs
    {
        /// <summary>
        /// The LNEntity object to lock.
        /// </summary>
        public object Object { get; private set; }
        /// <summary>
        /// Any information pertinent for the Unlock event routine to use later (optional).
        /// </summary>
        public object Info { get; set; }
        /// <summary>
        /// null = object not locked, true = object locked, false = stop process (a run-time exception is thrown presently).
        /// </summary>
        public bool? Successful { get; set; }
        public LockObjectEventArgs(object obj)
        {
            this.Object = obj;
            this.Successful = null;
            this.Info = null;
        }
    }

    /// <summary>
    /// Contains information about an UnlockObjectAfterUpdate event.
    /// </summary>
    public class UnlockObjectEventArgs
    {
        /// <summary>
        /// The LNEntity object to unlock.
        /// </summary>
        public object Object { get; private set; }
        /// <summary>
        /// Any info pertinent to unlocking the object (from the LockObjectForUpdate event).
        /// </summary>
        public object Info { get; private set; }
        /// <summary>
        /// Define whether or not the unlocking was successful (default is true).
        /// </summary>
        public bool Successful { get; set; }
        public UnlockObjectEventArgs(object obj, object lockInfo)
        {
            this.Object = obj;
            this.Successful = true;
            this.Info = lockInfo;
        }
    }

    /// <summary>
    /// A typed dictionary of columns used for table-entity to table-entity (first to many) relationships (the "[]" operator will "create" column objects when attempting to access unknown column IDs).
    /// </summary>
    public abstract class ColumnContainer
    {
        Dictionary<string, Column> columns;
        protected abstract ViewTemplate ViewTemplate { get; }
        protected abstract Column CreateColumn(Context context, Field field);
        readonly Context context;
        public ColumnContainer(Context context) { this.context = context; }
        protected internal Column GetColumn(Field field)
        {
            // The dictionary is created on first use and a column is built only once per field
            // name, so later lookups return the same Column instance.
            if (columns == null)
                columns = new Dictionary<string, Column>();
            Column column;
            if (!columns.TryGetValue(field.Name, out column))
            {
                column = CreateColumn(context, field);
                columns.Add(field.Name, column);
            }
            return column;
        }
    }

    public class SysVarDefinition
    {
        public string Name { get; private set; }
        public bool IsNumeric { get; private set; }
        public int Length { get; private set; }
        public int Decimals { get; private set; }
        public bool IsDynamic { get; private set; }
        public string Program { get; private set; }
        public bool IsFunction { get; private set; }

        public SysVarDefinition(string name, bool isNumeric, int length, int decimals, bool isDynamic, string program, bool isFunction)
        {
            this.Name = name;
            this.IsNumeric = isNumeric;
            this.Length = length;
            this.Decimals = decimals;
            this.IsDynamic = isDynamic;
            this.Program = program;
            this.IsFunction = isFunction;
        }
    }

    /// <summary>
    /// Base definition for all entities in the model (can only be a DataSet, Table, or SystemVariable).
    /// </summary>
    public abstract class Entity
    {
        Context context;

        internal virtual Context Context { get { return context; } set { context = value; } }

        protected Entity() { }
    }

    /// <summary>
    /// Provides functionality for DALTAVO system variables (PR0001 #1). Only methods should be exposed in the derivative class, not properties (LUW functions should have no return values (like "functions" in DALTAVO)).
    /// </summary>
    public abstract class SystemVariable : Entity
    {
        protected abstract SysVarDefinition Definition { get; }
        protected object GetValue()
        {
            object value = null;
            var vals = Context.GetSystemVariableValues(this.Definition);
            // Only the first returned value is used; an empty result gives null, which the typed
            // subclasses turn into their default.
            if (vals.Length > 0)
                value = vals[0];
            return value;
        }
    }

    /// <summary>
    /// Provides functionality for DALTAVO system variables (PR0001 #1) that return character/string values. Only methods should be exposed in the derivative class, not properties (LUW functions should have no return values (like "functions" in DALTAVO)).
    /// </summary>
    public abstract class StringSystemVariable : SystemVariable
    {
        /// <summary>
        /// Gets the variable's current value.
        /// </summary>
        /// <returns>The value.</returns>
        public string GetValue()
        {
            var value = base.GetValue();
            string result = "";
            // Any non-string value, including null, gives "" instead of throwing.
            if (value is string)
                result = (string)value;
            return result;
        }
    }
    /// <summary>
    /// Provides functionality for DALTAVO system variables (PR0001 #1) that return whole numbers. Only methods should be exposed in the derivative class, not properties (LUW functions should have no return values (like "functions" in DALTAVO)).
    /// </summary>
    public abstract class IntSystemVariable : SystemVariable
    {
        /// <summary>
        /// Gets the variable's current value.
        /// </summary>
        /// <returns>The value.</returns>
        public long GetValue()
        {
            var value = base.GetValue();
            long result = 0;
            // Numeric host values come back as decimal; they are rounded (banker's rounding by
            // default, so 2.5 gives 2) and cast to long, and anything else gives 0.
            if (value is decimal)
                result = (long)Math.Round((decimal)value);
            return result;
        }
    }
    /// <summary>
    /// Provides functionality for DALTAVO system variables (PR0001 #1) that return decimal numbers. Only methods should be exposed in the derivative class, not properties (LUW functions should have no return values (like "functions" in DALTAVO)).
    /// </summary>
    public abstract class DecimalSystemVariable : SystemVariable
    {
        /// <summary>
        /// Gets the variable's current value.
        /// </summary>
        /// <returns>The value.</returns>
        public decimal GetValue()
        {
            var value = base.GetValue();
            decimal result = 0;
            if (value is decimal)
                result = (decimal)value;
            return result;
        }
    }

    public class Logging
    {
        const string envVarName = "LOPENNETENTITYLOG";
        /// <summary>
        /// The output target is read once, when the class is first used, so changing the
        /// environment variable later has no effect on the target; the file path, though, is read
        /// again on every write.
        /// </summary>
        static LogOutput output = GetLogOutput();
        static LogForm logForm = null;
        public static void Error(params object[] infoList)
        {
            Log(LogEntryType.Error, infoList);
        }
        public static void Info(params object[] infoList)
        {
            Log(LogEntryType.Info, infoList);
        }
        static void Log(LogEntryType entryType, params object[] infoList)
        {
            if (output == LogOutput.None)
                return;

            string message = "";
            if (infoList.Length == 1)
                message = ToStr(infoList[0]);
            else if (infoList.Length == 2)
                message = ToStr(infoList[0]) + " " + ToStr(infoList[1]);
            else if (infoList.Length > 2)
            {
                StringBuilder sb = new StringBuilder();
                foreach (object o in infoList)
                {
                    if (sb.Length > 0)
                        sb.Append(" ");
                    sb.Append(ToStr(o));
                }
                message = sb.ToString();
            }

            switch (output)
            {
                case LogOutput.Desktop:
                    OutputToDesktop(message);
                    break;

                case LogOutput.File:
                    var logFilePath = GetLogFilePath();
                    if (logFilePath != null)
                    {
                        // Write failures are swallowed so logging can never break the caller.
                        try
                        {
                            File.AppendAllText(logFilePath, message + "\r\n");
                        }
                        catch { }
                    }
                    break;
            }
        }

        static string ToStr(object obj)
        {
            string result;
            if (obj == null)
                result = "(null)";
            else
                result = obj.ToString();
            return result;
        }

        static LogOutput GetLogOutput()
        {
            LogOutput result = LogOutput.None;
            string val = null;
            try {
                val = System.Environment.GetEnvironmentVariable(envVarName);
            } catch { }
            if (val == null)
                val = "";
            // "desktop" in any case goes to the log window; any other non-empty value is taken as
            // a file path; unset or blank turns logging off.
            val = val.Trim().ToLower();
            switch (val)
            {
                case "desktop":
                    result = LogOutput.Desktop;
                    break;

                default:
                    if (val.Length > 0)
                        result = LogOutput.File;
                    break;
            }
            return result;
        }

        static string GetLogFilePath()
        {
            string result = null;
            string val = null;
            try
            {
                val = System.Environment.GetEnvironmentVariable(envVarName);
            }
            catch { }
            if (val != null)
            {
                val = val.Trim();
                if (val != "")
                {
                    // A relative name is placed in the temp folder, e.g. "entity.log" becomes the
                    // temp path plus "entity.log".
                    if (!Path.IsPathRooted(val))
                        val = Path.Combine(Path.GetTempPath(), val);
                    result = val;
                }
            }
            return result;
        }

        static void OutputToDesktop(string message)
        {
            string date = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss");
            message = date + "\t" + message;
            if (logForm == null)
            {
                // Double-checked creation under a lock makes only one log window; showing it again
                // from another thread goes through Invoke onto the window's own thread.
                lock (typeof(LogForm))
                {
                    if (logForm == null)
                    {
                        logForm = new LogForm();
                        logForm.Show();
                    }
                    if (!logForm.Visible)
                    {
                        MethodInvoker show = delegate { logForm.Show(); };
                        logForm.Invoke(show);
                    }
                }
            }
            logForm.Append(message);
        }
    }

    /// <summary>
    /// An object that represents an email message to be sent using the ibmMail action block(s).
    /// </summary>
    public class IbmMailMessage
    {
        /// <summary>
        /// The email address of the sender (from field).
        /// </summary>
        public IbmMailAddress Sender { get; set; }
        /// <summary>
        /// The list of attached files
        /// </summary>
        public IbmMailAttachmentList Attachments { get { return attachments; } }
        /// <summary>
        /// The list of recipient email addresses to which the message is intended to be sent for review and other action (as specified by the recipient).
        /// </summary>
        public IbmMailAddressList ToList { get { return toList; } }
        /// <summary>
        /// The list of recipient email addresses to which the message is shared for informational purposes (and, in some cases, to fulfill some legal requirement for sending to a party).
        /// </summary>
        public IbmMailAddressList CCList { get { return ccList; } }
        /// <summary>
        /// The list of recipient email addresses to which the message is shared for informational purposes (and, in some cases, to fulfill some legal requirement for sending to a party) and anonymously.
        /// </summary>
        public IbmMailAddressList BCCList { get { return bccList; } }
        /// <summary>
        /// The subject of the email message.
        /// </summary>
        public string Subject { get; set; } // A null value is interpreted to mean that the subject is derived from the part of the message body or the attached documents. In some cases this function derives the subject from the first characters of the body. Other cases derive the subject from the ﬁrst characters of the attached document. Tests so far show the body is always checked ﬁrst.
        /// <summary>
        /// The coded character set identifier (ccsid) that indicates the character encoding to use for the subject and body of the email message.
        /// </summary>
        public string CCSID { get; set; }
        /// <summary>
        /// The text of the email message.
        /// </summary>
        public string Body { get; set; }
        /// <summary>
        /// A property that allows an email-sending program to convey its opinion to the receiving agent about the importance of the email. A larger value implies a higher priority email; a smaller value implies a lower priority email. An integer number between -2 and 2.
        /// </summary>
        public IbmMailPriority Priority { get; set; }
        /// <summary>
        /// The email message's level of timeliness and relevance.
        /// </summary>
        public IbmMailImportance Importance { get; set; }
        /// <summary>
        /// A property that allows an email-sending program to convey its opinion to the receiving agent about the sensitivity of the email.
        /// </summary>
        public IbmMailSensitivity Sensitivity { get; set; }
        /// <summary>
        /// The mime media type for the documents being attached to the mail message. Examples: “text/xml” to indicate the attached document is an xml file; “text/plain” to indicate the attached document is plain text; “application/octet-stream” to indicate the attached document contains binary data; “text/dif” to indicate the attached document is a Data Interchange Format (DIF) file; “text/html” to indicate the attached document contains HyperText Markup Language (HTML).
        /// </summary>
        public string ContentType { get; set; }

        private readonly IbmMailAttachmentList attachments = new IbmMailAttachmentList();
        private readonly IbmMailAddressList toList = new IbmMailAddressList();
        private readonly IbmMailAddressList ccList = new IbmMailAddressList();
        private readonly IbmMailAddressList bccList = new IbmMailAddressList();
        public IbmMailMessage()
        {
            Subject = "";
            CCSID = "";
            Body = "";
            ContentType = "";
        }
        /// <summary>
        /// Plain strings become addresses with an empty display name, through the list's string
        /// overload and the implicit conversion.
        /// </summary>
        public IbmMailMessage(string from, string to)
            : this()
        {
            Sender = from;
            ToList.Add(to);
        }
        public IbmMailMessage(string from, string to, string subject, string body)
            : this()
        {
            Sender = from;
            ToList.Add(to);

            Subject = subject;
            Body = body;
        }
        public IbmMailMessage(IbmMailAddress from, IbmMailAddress to)
            : this()
        {
            Sender = from;
            ToList.Add(to);
        }
    }

    /// <summary>
    /// An entry in the email recipient list consisting of an email address (required) and display name (optional).
    /// </summary>
    public class IbmMailAddress
    {
        /// <summary>
        /// The email address of the email message recipient.
        /// </summary>
        public string Address { get; private set; }
        /// <summary>
        /// The name of the email message recipient.
        /// </summary>
        public string DisplayName { get; private set; }
        public IbmMailAddress(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName;
        }
        public IbmMailAddress(string address)
            : this(address, "")
        {
        }
        /// <summary>
        /// Lets a bare address string be used wherever an IbmMailAddress is expected, with an empty
        /// display name.
        /// </summary>
        public static implicit operator IbmMailAddress(string address)
        {
            return new IbmMailAddress(address);
        }
    }

    /// <summary>
    /// An entry in the email attachment list consisting of a path (required) and display name (optional).
    /// </summary>
    public class IbmMailAttachment
    {
        public string Path { get; private set; }
        public string DisplayName { get; private set; }
        public IbmMailAttachment(string path, string displayName)
        {
            Path = path;
            DisplayName = displayName;
        }
        public IbmMailAttachment(string path) : this(path, "") { }
    }

    /// <summary>
    /// A list of email addresses.
    /// </summary>
    public class IbmMailAddressList : List<IbmMailAddress>
    {
        /// <summary>
        /// These hide List.Add rather than override it, so they apply only when called through
        /// IbmMailAddressList; the base Add still takes IbmMailAddress objects.
        /// </summary>
        public new void Add(string address)
        {
            base.Add(new IbmMailAddress(address));
        }

        public new void Add(string address, string displayName)
        {
            base.Add(new IbmMailAddress(address, displayName));
        }
    }

    /// <summary>
    /// A list of email attachments.
    /// </summary>
    public class IbmMailAttachmentList : List<IbmMailAttachment>
    {
        public new void Add(string path)
        {
            base.Add(new IbmMailAttachment(path));
        }
        public new void Add(string path, string displayName)
        {
            base.Add(new IbmMailAttachment(path, displayName));
        }
    }
}
