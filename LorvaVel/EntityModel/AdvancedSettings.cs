/*
 * Holds per-connection tuning options, each with a default set in the constructor, and copies them
 * onto a Session when Apply is called. ToString flattens every option into one string, and
 * ContextConnectionSettings.ToString embeds that string in its own. A new option must therefore be
 * added both to the objs array in ToString and to Apply, or one of them will leave it out. Apply
 * also passes the owning Context's communication log level to the session, unless that level is
 * Unchanged.
 */
using System.Text;

using LorvaVel;


namespace LorvaVel.EntityModel
{
    public class AdvancedSettings
    {
        /// <summary>
        /// Owning context; Apply reads its commLogLevel, and VerifyNotConnected delegates to it.
        /// </summary>
        readonly Context owner;

        public bool TCPNoDelayEnabled { get; set; }

        public bool IPv6Enabled { get; set; }

        public bool CommitmentControlOnServer { get; set; }

        
        public string XRunExceptionalArguments { get; set; }
        public char DivertLocks { get; set; }
        public int JobPriorityExecution { get; set; }

        public string ClientToServerTranslationTable { get; set; }
        public string ServerToClientTranslationTable { get; set; }

        public char DollarSign { get; set; }
        public char HashSign { get; set; }
        public char AtSign { get; set; }

        public string LogStampFunctionName { get; set; }

        internal Context Context { get { return owner; } }
        

        public AdvancedSettings(Context owner)
        {
            this.owner = owner;

            // These defaults are what Apply sends to the session unless a caller changes them
            // first.
            this.TCPNoDelayEnabled = true;
            this.IPv6Enabled = false;
            this.LogStampFunctionName = "LorvaVel";
            this.JobPriorityExecution = 20;
            this.ServerToClientTranslationTable = "*JOB";
            this.ClientToServerTranslationTable = "*JOB";
            this.AtSign = '@';
            this.CommitmentControlOnServer = true;
            this.DivertLocks = 'Z';
            this.DollarSign = '$';
            this.HashSign = '#';
            this.XRunExceptionalArguments = "";
        }




        void VerifyNotConnected()
        {
            Context.VerifyNotConnected();
        }

        /// <summary>
        /// This has to be updated as new advanced settings are added.
        /// </summary>
        public override string ToString()
        {
            var buf = new StringBuilder();
            // The position of each value in this array becomes its index in the output, so
            // reordering it changes the resulting string for the same settings.
            object[] objs = { AtSign, ClientToServerTranslationTable, CommitmentControlOnServer, DivertLocks, DollarSign,
                                HashSign, IPv6Enabled, JobPriorityExecution, LogStampFunctionName, ServerToClientTranslationTable,
                                TCPNoDelayEnabled, XRunExceptionalArguments };

            // Each value gets "@" and its index in front, which keeps neighbouring values apart.
            // With the defaults the output begins "@0@@1*JOB@2True", from AtSign '@', then "*JOB",
            // then True. A null string adds nothing after its index.
            for (int x = 0; x < objs.Length; x++)
            {
                object o = objs[x];

                buf.Append("@");
                buf.Append(x);
                buf.Append(o);
            }

            return buf.ToString();
        }


        /// <summary>
        /// Apply these settings the a session handler.
        /// </summary>
        internal void Apply(Session session)
        {
            session.AtSign = this.AtSign;
            session.CtoSTranslationTable = this.ClientToServerTranslationTable;
            session.CommitmentControlOnServer = this.CommitmentControlOnServer;
            session.DivertLocks = this.DivertLocks;
            session.DollarSign = this.DollarSign;
            session.HashSign = this.HashSign;
            session.IPv6Enabled = this.IPv6Enabled;
            session.PriorityExecution = this.JobPriorityExecution;
            session.LogStampFunctionName = this.LogStampFunctionName;
            session.StoCTranslationTable = this.ServerToClientTranslationTable;
            session.TCP_NODELAYEnabled = this.TCPNoDelayEnabled;
            session.XRunExceptionalArguments = this.XRunExceptionalArguments;

            // Emergency is only a starting value; it is sent to the session only when commLogLevel
            // is not Unchanged.
            var level = LorvaVel.LogLevel.Emergency;

            if (Context.commLogLevel != LogLevel.Unchanged)
            {
                // Each named level of commLogLevel is mapped to the LorvaVel.LogLevel with the
                // same name; a value not listed here keeps Emergency.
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
                // When commLogLevel is Unchanged this call is skipped, so the session keeps
                // whatever logging level it already had.
                session.SetLoggingLevel(level);
            }
        }

    }
}
