/*
 * Models one parameter of a Function as a persistent object that pairs a referenced Field with a
 * direction. Its display name is qualified by the owning function's local name, and the grid shows
 * the local name, direction and field.
 */
using System.ComponentModel;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;
using System.Runtime.Serialization;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
	[DataContract(Name="FunctionParam")]
	class FunctionParameter : PersistentObject, IDisplayName, IDisplayClass, IProperties
	{
		#region XML constants

		/// <summary>
		/// Holds the parameter's field by reference, and the Field property reads and writes
		/// through it.
		/// </summary>
		[DataMember(Name="Field")]
		PersistentObjectReference<Field> field = new PersistentObjectReference<Field>();
        [DataMember(Name="Direction")]
        FunctionParameterDirection direction;

		#endregion

		#region Property grid properties

		static readonly PersistentObjectProperty DirectionProperty = new PersistentObjectProperty(typeof(FunctionParameter), "Direction", Resources.DispFunctionParamDir, Resources.PropCategoryDaltavo, Resources.DescFuncParamDir, PersistentObjectProperty.Behaviour.Editable);
		static readonly PersistentObjectProperty FieldProperty = new PersistentObjectProperty(typeof(FunctionParameter), "Field", Resources.DispFunctionParamField, Resources.PropCategoryDaltavo, Resources.DescFuncParamField, PersistentObjectProperty.Behaviour.Default);

		#endregion
		#region Properties

		/// <summary>
		/// Returns null when the parent is not a Function, while IDisplayName.Value relies on it
		/// being one.
		/// </summary>
		public Function Parent
		{
			get { return base.Parent as Function; }
		}
		public Field Field
		{
			get { return field.Value; }
			set { field.Value = value; }
		}
		public FunctionParameterDirection Direction
		{
			get { return direction; }
			set { direction = value; }
		}

		#endregion

		#region IDisplayName Members

		string IDisplayName.Value
		{
			// For example, function ORDCALC with parameter QTY displays as "ORDCALC.QTY".
			get { return Parent.LocalName + "." + LocalName; }
		}

		#endregion

		#region IDisplayClass Members

		string IDisplayClass.Value
		{
			get { return Resources.DispFunctionParam; }
		}

		#endregion

		#region IProperties Members

		PropertyDescriptor[] IProperties.Properties
		{
			get 
			{
				PersistentObjectProperty[] attrs = new PersistentObjectProperty[] 
				{
                    LocalNameProperty,
					DirectionProperty, 
					FieldProperty,
				};
				return attrs;
			}
		}

		#endregion
	}
}
