using System.Windows.Forms;

namespace Daltavo.VisualStudio.RepositoryExplorer
{
    /// <summary>
    /// Encapsulates all the information about a Table object.<br />
    /// </summary>
    public class TableDocumentObject : DocumentObjectBase
    {
        /// <summary>
        /// Only the port is held as an int and so defaults to 0; every string field below starts as
        /// an empty string, so those getters return "" rather than null until set.
        /// </summary>
        private int portNumber;
        /// <summary>
        /// The Server
        /// </summary>
        public string Server
        {
           get { return server; }
           set { server = value; }
        }
        /// <summary>
        /// The Partition
        /// </summary>
        public string Partition
        {
           get { return partition; }
           set { partition = value; }
        }
        /// <summary>
        /// The Language
        /// </summary>
        public string Language
        {
           get { return language; }
           set { language = value; }
        }
        /// <summary>
        /// The Port Number
        /// </summary>
        public int PortNumber
        {
           get { return portNumber; }
           set { portNumber = value; }
        }
        /// <summary>
        /// The Catalog
        /// </summary>
        public string Catalog
        {
           get { return catalog; }
           set { catalog = value; }
        }
        /// <summary>
        /// This is the name of the table
        /// </summary>
        public string Name
        {
           get { return name; }
           set { name = value; }
        }
        /// <summary>
        /// The BaseName
        /// </summary>
        public string BaseName
        {
           get { return baseName; }
           set { baseName = value; }
        }
        /// <summary>
        /// The Library
        /// </summary>
        public string Library
        {
           get { return library; }
           set { library = value; }
        }
        /// <summary>
        /// These initial values mean a newly created table object never reports null for its
        /// connection or naming properties.
        /// </summary>
        private string server = "";
        private string partition = "";
        private string language = "";
        private string catalog = "";
        private string name = "";
        private string baseName = "";
        private string library = "";
    }
}
