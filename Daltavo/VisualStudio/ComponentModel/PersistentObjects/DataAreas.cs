/*
 * Defines two serializable data area kinds, string and numeric, which share IbmDataAreaBase and
 * differ only in the localized text they return for Type and for the display class value. Each
 * kind exposes the same four property descriptors through IProperties, in a fixed order.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using LorvaVel;

using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;
using LocalResources = Daltavo.VisualStudio.Localizable.Resources;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    // IBM string data area
    [DataContract(Name = "StrDta")]
    internal class IbmStringDataArea : IbmDataAreaBase, IDisplayClass, IProperties
    {
        #region Properties
        //
        // Overrides of PersistentObject members
        //

        public override string Type
        {
            // Type is computed rather than stored, so it always returns the current localized
            // string and never a persisted value.
            get { return LocalResources.DispDataAreaString; }
        }

        #endregion

        #region IDisplayClass Membders

        string IDisplayClass.Value 
        {
            get { return LocalResources.DispDataAreaString; }
        }

        #endregion

        #region IProperties Membders

        PropertyDescriptor[] IProperties.Properties
        {
            // A new array is built on each read, so a caller that changes the returned array does
            // not affect later reads; the order here is the order in which the descriptors are
            // handed out.
            get { return new PropertyDescriptor[] {
					LocalNameProperty,
					IbmObjectNameProperty,
					IbmDataAreaBase.TypeProperty,
					IbmDataAreaBase.LibraryProperty,
				}; 
            }
        }
        #endregion
    }

    // IBM numeric data area
    [DataContract(Name = "NumDta")]
    internal class IbmNumericDataArea : IbmDataAreaBase, IDisplayClass, IProperties
    {
        #region Properties
        //
        // Overrides of PersistentObject members
        //

        public override string Type
        {
            get { return LocalResources.DispDataAreaNumeric; }
        }

        #endregion

        #region IDisplayClass Membders

        string IDisplayClass.Value
        {
            get { return LocalResources.DispDataAreaNumeric; }
        }

        #endregion

        #region IProperties Membders

        PropertyDescriptor[] IProperties.Properties
        {
            get
            {
                // These are the same four descriptors as the string data area, so only Type and
                // the display text tell the two kinds apart.
                return new PropertyDescriptor[] {
                    LocalNameProperty,
					IbmObjectNameProperty,
					IbmDataAreaBase.TypeProperty,
					IbmDataAreaBase.LibraryProperty,
				};
            }
        }

    #endregion
    }
}
