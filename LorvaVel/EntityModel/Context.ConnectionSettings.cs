/*
 * Holds the server, partition, port, language, user and Kerberos choices for a Context, plus an
 * AdvancedSettings object that shares the same owner. Each public setter calls VerifyNotConnected
 * on the owner before storing its value. Language turns the subclass's LanguageNo into a Lang
 * through the owner, and caches the result per id. Apply copies these values onto a Session, then
 * applies the advanced settings. ToString joins trimmed, lower-cased values with "$".
 */
using System;
using System.Text;
using System.Collections.Generic;
using LorvaVel;
using LogLevel = LorvaVel.LogLevel;

namespace LorvaVel.EntityModel
{
	public abstract class ContextConnectionSettings
	{
		#region 11. Settings

        string server = "";

		public string Server
		{
            get { return server; }
			set { VerifyNotConnected(); server = value; }
		}


		string partition = "";

		public string Partition
		{
            get { return partition; }
			set { VerifyNotConnected(); partition = value; }
		}


        int portNumber = 0;

		public int PortNumber
		{
            get { return portNumber; }
			set { VerifyNotConnected(); portNumber = value; }
		}


        internal abstract int LanguageNo { get; set; }

        /// <summary>
        /// Caches lookups per language id, null results included. An id the owner could not resolve
        /// is stored as null, so later reads throw without asking the owner again.
        /// </summary>
        Dictionary<int, Lang> langMap = new Dictionary<int, Lang>();

        internal Lang Language
        {
            get
            {
                var id = LanguageNo;
                Lang l;
                if (!langMap.TryGetValue(id, out l))
                {
                    l = owner.GetLanguage(id);
                    langMap.Add(id, l);
                }
                // A missing language always ends in InvalidOrNoLanguageException, whether the null
                // came from the owner just now or from the cache.
                if (l == null)
                    throw new InvalidOrNoLanguageException();
                return l;
            }
        }

        internal string LanguageCode
        {
            get
            {
                var l = Language;
                return l.DaltavoLanguageCode;
            }
        }

        string userName = "";

        public string UserName
        {
            get { return userName; }
            set { VerifyNotConnected(); userName = value; }
        }

        bool useKerberos = false;
        public bool UseKerberos
        {
            get { return useKerberos; }
            set { VerifyNotConnected(); useKerberos = value; }
        }



        readonly AdvancedSettings advancedSettings;
        public AdvancedSettings AdvancedSettings
        {
            get { return advancedSettings; }
        }
		#endregion

		#region 12. Constructors

        readonly Context owner;
        internal Context Context { get { return owner; } }

		/// <summary>
		/// The AdvancedSettings is built here against the same owner, so both objects check the
		/// same Context for connection state.
		/// </summary>
		internal ContextConnectionSettings(Context owner)
		{
			this.owner = owner;
            advancedSettings = new AdvancedSettings(owner);
		}
		#endregion

        #region Apply()

        /// <summary>
        /// Make all the settings in this object available to a Session object.
        /// </summary>
        internal void Apply(Session session)
        {
            session.ComputerName = Server;
            session.PortNumber = PortNumber;
            session.Partition = Partition;

            var l = Language;
            if (l == null)
                throw new InvalidOrNoLanguageException();
            session.LanguageCode = l.DaltavoLanguageCode;                
            // The encoding comes from the language's code page. System.Text.Encoding.GetEncoding
            // throws for a code page the platform does not support. LanguageIsDBCS is set for any
            // encoding that is not single-byte.
            session.LanguageEncoding = System.Text.Encoding.GetEncoding(l.CodePage);
            session.LanguageIsDBCS = !session.LanguageEncoding.IsSingleByte;

            // The advanced settings are applied last; they include forwarding the context's log
            // level to the session.
            this.AdvancedSettings.Apply(session);
        }

        #endregion


        protected void VerifyNotConnected()
        {
            Context.VerifyNotConnected();
        }

        public override string ToString()
        {
            // For example, Server " SRV ", port 100, partition "Dem", language code "ENG", user
            // "USR1" and Kerberos off give "srv$100$dem$eng$usr1$False$@0@@1*JOB..." with the
            // default advanced settings. LanguageCode throws if no language resolves.
            return String.Join("$", new string[] {
                Server.Trim().ToLowerInvariant(),
                this.PortNumber.ToString(),
                Partition.Trim().ToLowerInvariant(),
                LanguageCode.Trim().ToLowerInvariant(),
                UserName.Trim().ToLowerInvariant(),
                UseKerberos.ToString(),
                AdvancedSettings.ToString()
            });
        }
    }
}
