/*
 * Models an OS command as a persistent object that holds command text and an owned list of
 * parameter objects, each with a maximum length and a string flag. Both types publish editable
 * properties through static PersistentObjectProperty descriptors returned by IProperties, and both
 * give localized display text through IDisplayClass. GetDefaultCollectionFor routes any parameter
 * child into the command's Parameters list.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using LorvaVel;

using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;
using LocalResources = Daltavo.VisualStudio.Localizable.Resources;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    [DataContract(Name = "OSCmdParam")]
    class OSCommandParameter : PersistentObject, IProperties, IDisplayClass
    {
        #region Properties

        /// <summary>
        /// The DataMember Name, not the field name, is what gets serialized, so renaming the field
        /// keeps stored data readable while changing Name does not.
        /// </summary>
        [DataMember(Name = "MaxLength")]
        private int maxLength = 0;

        public int MaxLength
        {
            get { return maxLength; }
            set { maxLength = value; }
        }

        /// <summary>
        /// The value is true for parameters created in code; DataContractSerializer does not run
        /// field initializers, so a deserialized value comes only from the stored data.
        /// </summary>
        [DataMember(Name = "IsString")]
        private bool isString = true;
        public bool IsString
        {
            get { return isString; }
            set { isString = value; }
        }

        #endregion

        #region Property descriptors
        /// <summary>
        /// The second argument matches the MaxLength property name above, and the last argument
        /// marks it editable; because the descriptor is static, one instance serves every
        /// parameter.
        /// </summary>
        static readonly PropertyDescriptor MaxLengthProperty =
            new PersistentObjectProperty(typeof(OSCommandParameter), "MaxLength", LocalResources.DispOSCommandParamMaxLength, LocalResources.PropCategoryLocal, LocalResources.DescOSCmdParamMaxLength, PersistentObjectProperty.Behaviour.Editable);

        static readonly PropertyDescriptor IsStringProperty =
            new PersistentObjectProperty(typeof(OSCommandParameter), "IsString", LocalResources.DispOSCommandParamIsString, LocalResources.PropCategoryLocal, LocalResources.DescOSCmdParamIsString, PersistentObjectProperty.Behaviour.Editable);
        #endregion

        #region IProperties Membders

        PropertyDescriptor[] IProperties.Properties
        {
            get
            {
                return new PropertyDescriptor[] {
					LocalNameProperty,
					MaxLengthProperty,
					IsStringProperty,
				};
            }
        }

        #endregion

        #region IDisplayClass Membders

        string IDisplayClass.Value
        {
            get { return LocalResources.DispOSCommandParam; }
        }

        #endregion
    }

    // Represents an IBM OS command
    [DataContract(Name = "OSCmd")]
    internal class IbmOSCommand : PersistentObject, IDisplayClass, IProperties, IMemberOfInspectableList
    {
        #region Properties
        [DataMember(Name = "Cmd")]
        private string command = "";

        public string Command
        {
            get { return command; }
            set { command = value; }
        }

        /// <summary>
        /// The collection is created once and the field is readonly, so callers add or remove
        /// parameters through Parameters instead of replacing the list.
        /// </summary>
        [DataMember(Name = "Params")]
        private readonly PersistentObjectCollection<OSCommandParameter> parameters = new PersistentObjectCollection<OSCommandParameter>();

        public PersistentObjectCollection<OSCommandParameter> Parameters
        {
            get { return parameters; }
        }

        #endregion

        #region Constructors
        public IbmOSCommand()
        {
        }

        #endregion

        #region Property descriptors
        static PropertyDescriptor CommandProperty = new PersistentObjectProperty(typeof(IbmOSCommand), "Command", LocalResources.DispOSCommandText, LocalResources.PropCategoryIbm, LocalResources.DescOSCmdText, PersistentObjectProperty.Behaviour.Editable);

        #endregion

        #region Overrides

        /// <summary>
        /// Answers which of this command's lists a given child belongs in. The is test accepts
        /// OSCommandParameter and any subclass, so those children go to Parameters; every other
        /// child, including null, yields null.
        /// </summary>
        public override PersistentObjectCollection GetDefaultCollectionFor(PersistentObject child)
        {
            PersistentObjectCollection defaultList = null;

            if (child is OSCommandParameter)  // Note: is OSCommandParameter includes derived classes
                defaultList = Parameters;

            return defaultList;
        }

        #endregion

        #region IProperties Membders

        PropertyDescriptor[] IProperties.Properties
        {
            get
            {
                // Only the local name and the command text are listed; parameters are reached
                // through the Parameters collection, not through a descriptor.
                return new PropertyDescriptor[] {
					LocalNameProperty,
					CommandProperty,
				};
            }
        }

        #endregion

        #region IDisplayClass Membders

        string IDisplayClass.Value
        {
            get { return LocalResources.DispOSCommand; }
        }



        #endregion
    }
}
