/*
 * Base class for program parameters. It holds the serialized direction and builds property lists
 * that put local name and direction ahead of each subclass's own descriptors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;


using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    /// <summary>
    /// With no Name given, the data contract takes the class name.
    /// </summary>
    [DataContract()]
    class ProgramParameterBase : PersistentObject
    {
        #region PersistentObject. Public Properties

        /// <summary>
        /// The direction holds the enum's zero value until it is set or deserialized.
        /// </summary>
        [DataMember(Name = "Dir")]
        private ProgramParameterDirection direction;

        public ProgramParameterDirection Direction
        {
            get { return this.direction; }
            set { this.direction = value; }
        }

        #endregion


        #region Static Property Descriptors
        private static readonly PropertyDescriptor DirectionProperty =
            new PersistentObjectProperty(
                                typeof(ProgramParameterBase),
                                "Direction",
                                Resources.DispProgramParamDir,
                                Resources.PropCategoryDaltavo,
                                Resources.DescPgmParmDir,
                                PersistentObjectProperty.Behaviour.EditableWhenNoPeer
                                );
        #endregion
        /// <summary>
        /// Always starts with LocalName and then Direction, then appends the arguments in the order
        /// given. With no arguments the result holds just those two; passing a single Length
        /// descriptor gives three.
        /// </summary>
        protected PropertyDescriptor[] IncludeDefaultParameters(params PropertyDescriptor[] parameters)
        {
            var list = new List<PropertyDescriptor>();

            list.Add(LocalNameProperty);     // Local Name
            list.Add(DirectionProperty); // Direction            

            list.AddRange(parameters);

            return list.ToArray();
        }
    }
}
