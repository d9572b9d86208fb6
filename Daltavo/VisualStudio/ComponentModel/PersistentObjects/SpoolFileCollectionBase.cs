/*
 * Defines serializable spool file collection settings: an empty common base, one kind holding a
 * queue and library name, and one holding a user name. The base adds nothing to PersistentObject
 * except marking both kinds as IMemberOfInspectableList. Each kind stores its names as strings
 * that start empty, publishes them as editable descriptors in the Ibm category alongside the local
 * name, and returns its own localized display text.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;
using LocalResources = Daltavo.VisualStudio.Localizable.Resources;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    // A data model class.
    [DataContract]
    internal class SpoolFileCollectionBase : PersistentObject, IMemberOfInspectableList
    {
    }

    // A data model class.
    [DataContract(Name = "QueueSpoolFileColl")]
    internal class QueueSpoolFileCollection : SpoolFileCollectionBase, IDisplayClass, IProperties
    {
        #region Properties

        /// <summary>
        /// The field is stored as Queue and starts as an empty string, so reading QueueName on a
        /// new instance gives empty text rather than null.
        /// </summary>
        [DataMember(Name = "Queue")]
        private string queueName = "";

        public string QueueName
        {
            get { return queueName; }
            set { queueName = value; }
        }

        /// <summary>
        /// The field is serialized under the short name Lib, which differs from the property name
        /// LibraryName; that DataMember name must stay as it is for existing serialized data to
        /// load into this field.
        /// </summary>
        [DataMember(Name = "Lib")]
        private string libraryName = "";

        public string LibraryName
        {
            get { return libraryName; }
            set { libraryName = value; }
        }

        #endregion

        #region Constructors
        public QueueSpoolFileCollection()
        {
        }
        #endregion

        #region Property descriptors
        /// <summary>
        /// The descriptor is static, so one instance serves every collection, and its string
        /// argument matches the QueueName property above.
        /// </summary>
        static PropertyDescriptor QueueNameProperty =
            new PersistentObjectProperty(typeof(QueueSpoolFileCollection), "QueueName", LocalResources.DispSpoolFileQueue, LocalResources.PropCategoryIbm, LocalResources.DescSpoolFileCollQueueName, PersistentObjectProperty.Behaviour.Editable);

        static PropertyDescriptor LibraryNameProperty =
            new PersistentObjectProperty(typeof(QueueSpoolFileCollection), "LibraryName", LocalResources.DispSpoolFileLibrary, LocalResources.PropCategoryIbm, LocalResources.DescSpoolFileCollLibName, PersistentObjectProperty.Behaviour.Editable);

        #endregion
        #region IProperties Membders

        PropertyDescriptor[] IProperties.Properties
        {
            // A new array is built on each read, listing the local name before the queue and
            // library names.
            get { return new PropertyDescriptor[] {
					LocalNameProperty,
					QueueNameProperty,
					LibraryNameProperty,
				}; 
            }
        }
        #endregion

        #region IDisplayClass Membders

        string IDisplayClass.Value
        {
            get { return LocalResources.DispQueueSpoolFileCollection; }
        }

        #endregion
    }

    // A data model class.
    [DataContract(Name = "UserSpoolFileColl")]
    internal class UserSpoolFileCollection : SpoolFileCollectionBase, IDisplayClass, IProperties
    {
        #region Properties

        /// <summary>
        /// Unlike the queue kind, this kind keeps a single name, which is an empty string on new
        /// instances.
        /// </summary>
        [DataMember(Name = "UserName")]
        private string userName = "";

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        #endregion

        #region Constructors
        public UserSpoolFileCollection()
        {
        }
        #endregion

        #region Property descriptors
        static PropertyDescriptor UserNameProperty =
            new PersistentObjectProperty(typeof(UserSpoolFileCollection), "UserName", LocalResources.DispSpoolFileUserName, LocalResources.PropCategoryIbm, LocalResources.DescSpoolFileCollUser, PersistentObjectProperty.Behaviour.Editable);

        #endregion

        #region IProperties Membders

        PropertyDescriptor[] IProperties.Properties
        {
            get
            {
                // Only two descriptors are listed here: the local name and the user name.
                return new PropertyDescriptor[] {
					LocalNameProperty,
					UserNameProperty,
				};
            }
        }
        #endregion

        #region IDisplayClass Membders

        string IDisplayClass.Value
        {
            // This display text is what tells this kind apart from the queue kind, since both
            // derive from the same base.
            get { return LocalResources.DispUserSpoolFileCollection; }
        }

        #endregion
    }
}
