using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
namespace Daltavo.VisualStudio.RepositoryExplorer.PersistentObjects
{
	/// <summary>
	/// Represents a collection of connections.
	/// </summary>
	public class ConnectionList : List<Connection>
	{
	}

	/// <summary>
	/// Represents a connection, as in server, port, partition, language, credential, etc.
	/// </summary>
	public class Connection
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public Connection()
		{
			// The default code page is that of the system running the tool, so it can differ
			// between machines.
			languageCodepage = System.Text.Encoding.Default.CodePage;
        }

		/// <summary>
		/// Gets unique key for this connection.
		/// </summary>
		public string UniqueKey
		{
			// The schema name is appended with no separator. For example, server "srv", port 80,
			// partition "P1", language "EN" and schema "" give "CONNECTION_srv_80_P1_EN".
			get { return "CONNECTION_" + this.Server + "_" + this.PortNumber + "_" + this.Partition + "_" + this.Language + this.SchemaName; }
		}
		
		/// <summary>
		/// Gets or sets fields associalted with each connection.
		/// </summary>
		private string server = "";
		private int portNumber = 0;
		private string partition = "";
		private string language = "";
		private int languageCodepage;
		private string schemaName = "";
		private bool saveCredential = false;
		private string userName = "";
        private string password = "";
        private List<string> noAlphaGroupingList = new List<string>();

        /// <summary>
		/// Gets or sets server name.
		/// </summary>
		public string Server
		{
			get { return this.server; }
			set { server = value; }
		}

		/// <summary>
		/// Gets or sets listening port number for this connection.
		/// </summary>
		public int PortNumber
		{
			get { return this.portNumber; }
			set { this.portNumber = value; }
		}

		/// <summary>
		/// Gets or sets partition number for this connection.
		/// </summary>
		public string Partition
		{
			get { return this.partition; }
			set { this.partition = value; }
		}

		/// <summary>
		/// Gets or sets ISO code language for this connection.
		/// </summary>
		public string Language
		{
			get { return this.language; }
			set { this.language = value; }
		}
		
		/// <summary>
		/// Gets or sets ASCII code page for the language.
		/// </summary>
		public int LanguageCodepage
		{
			get { return this.languageCodepage; }
			set { this.languageCodepage = value; }
		}
		
		/// <summary>
		/// Gets or sets schema name.
		/// </summary>
		public string SchemaName
		{
			get { return this.schemaName; }
			set { this.schemaName = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to save authentication info.
		/// </summary>
		public bool SaveCredential
		{
			get { return this.saveCredential; }
			set { this.saveCredential = value; }
		}

		/// <summary>
		/// Gets or sets user used to log onto DALTAVO server.
		/// </summary>
		[XmlIgnore] public string UserName
		{
			get { return this.userName; }
			set { this.userName = value; }
		}
		
		/// <summary>
		/// Gets or sets user password.
		/// </summary>
		[XmlIgnore]public string Password
		{
			get { return this.password; }
			set { this.password = value; }
		}

		/// <summary>
		/// Gets or sets user name and password.
		/// </summary>
		public string[] Credential
		{
			get 
			{
				string[] credential = new string[]{"", ""};
				if (SaveCredential)
				{
					credential = new string[2]{ UserName, Password };
				}
				return credential;
			}
			set
			{
				UserName = value[0];
				Password = value[1];
			}
		}

        /// <summary>
        /// Gets or sets a list of item keys for which no seperate alphabetical grouping is required.
        /// </summary>
        public List<string> NoAlphaGroupingList
        {
            get { return noAlphaGroupingList; }
            set { noAlphaGroupingList = value; }
        }
	}
}
