using System;

namespace LorvaVel.EntityModel
{
	/// <summary>
	/// Describes the type of the data to be maintained by Entity model
	/// </summary>
	public enum DataType
	{
		/// <summary>
		/// signed 64-bit integer (equivalent to long in C#, or int64 in Visual Basic .NET)
		/// </summary>
		Int64 = 0,
		/// <summary>
		/// string 
		/// </summary>
		String,
		/// <summary>
		/// double-precision floating point
		/// </summary>
		Double,
		/// <summary>
		/// This data type offers more room for significant figures than Double, so it can represents values more accurately in some cases.
		/// </summary>
		Decimal,
		/// <summary>
		/// Date time
		/// </summary>
		DateTime,
		/// <summary>
		/// array of 8-bit unsigned integer types
		/// </summary>
		ByteArray,
		/// <summary>
		/// Values continue in order from ByteArray, so inserting a member shifts these numbers.
		/// </summary>
		Int32,
		Int16,
		Single,
		Byte,
		SByte,
		UInt16,
		UInt32,
		Boolean
	}

	/// <summary>
	/// Describes whether a column from the data source is modified or not.
	/// </summary>
	public enum ColumnAccess 
	{
		/// <summary>
		/// Column can be modified in both ways. Client and server can be modified different value.
		/// </summary>
		ReadWrite = 0,
		/// <summary>
		/// The column values cannot be changed directly only with the method of SetColumn.
		/// </summary>
		Read,
		/// <summary>
		/// Client cannot retrieve the real value from SQL layer.
		/// </summary>
		Write,
		/// <summary>
		/// Client cannot access to both ways. This is no code access.
		/// </summary>
		None
	}

	/// <summary>
	/// Describes the type of the containing column from the data source; a real column comes from the database and virtual columns do not.
	/// </summary>
	public enum ColumnType
	{
		/// <summary>
		/// Numbering starts at 1, so the default value 0 is not a named member.
		/// </summary>
		Real = 1,
		VirtualRead = 2,
		VirtualWrite = 3,
		VirtualReadWrite = 4
	}

	/// <summary>
	/// Specifying how to overwrite current values with new values.
	/// </summary>
	public enum ConflictResolveMode
	{		
		/// <summary>
		/// Keep current values when the values are conflicved
		/// </summary>
		KeepCurrentValues,		
		
		/// <summary>
		/// Overwrite current values when the values are conflicved
		/// </summary>
		OverwriteCurrentValues	
	}

	/// <summary>
	/// Determines where DataObjects are retrieved from.
	/// </summary>
	public enum DataSourceType
	{
		/// <summary>
		/// Retrieve from the database.
		/// </summary>
		Database = 1,

		/// <summary>
		/// Retrieve from a dataset.
		/// </summary>
		Dataset = 2
	}

	/// <summary>
	/// Authority granted on a file.
	/// </summary>
	public enum FileAuthority
	{
		/// <summary>
		/// Values are character codes sent to the host; renumbering breaks the mapping.
		/// </summary>
		None = 78,
		FullControl = 65,
		ReadExecuteOnly = 82
	}

	/// <summary>
	/// Mode used when transferring a file.
	/// </summary>
	public enum FileTransferMode
	{
		Text = 0,
		Binary = 1
	}

	/// <summary>
	/// Importance of an IBM i mail message.
	/// </summary>
	public enum IbmMailImportance
	{
		Normal = 0,
		Low = 1,
		High = 2
	}

	/// <summary>
	/// Priority of an IBM i mail message.
	/// </summary>
	public enum IbmMailPriority
	{
		Normal = 0,
		Low = 1,
		Urgent = 2
	}

	/// <summary>
	/// Sensitivity of an IBM i mail message.
	/// </summary>
	public enum IbmMailSensitivity
	{
		None = 0,
		Personal = 1,
		Private = 2,
		Confidential = 3
	}

	/// <summary>
	/// Direction of an IBM i program parameter.
	/// </summary>
	public enum IbmProgramParameterDirection
	{
		Input = 0,
		Output = 1,
		Both = 2
	}

	/// <summary>
	/// Type of an IBM i program parameter.
	/// </summary>
	public enum IbmProgramParameterType
	{
		Alpha = 0,
		/// <summary>
		/// Code is 1000 for signed or 2000 for packed, plus ten times the digits, plus the
		/// decimals. Example: Packed_15_5 is 2000 + 150 + 5 = 2155.
		/// </summary>
		Signed_1_0 = 1010,
		Signed_2_0 = 1020,
		Signed_3_0 = 1030,
		Signed_4_0 = 1040,
		Signed_5_0 = 1050,
		Signed_6_0 = 1060,
		Signed_7_0 = 1070,
		Signed_8_0 = 1080,
		Signed_9_0 = 1090,
		Signed_10_0 = 1100,
		Signed_11_0 = 1110,
		Signed_12_0 = 1120,
		Signed_13_0 = 1130,
		Signed_14_0 = 1140,
		Signed_15_0 = 1150,
		Signed_15_5 = 1155,
		Packed_1_0 = 2010,
		Packed_2_0 = 2020,
		Packed_3_0 = 2030,
		Packed_4_0 = 2040,
		Packed_5_0 = 2050,
		Packed_6_0 = 2060,
		Packed_7_0 = 2070,
		Packed_8_0 = 2080,
		Packed_9_0 = 2090,
		Packed_10_0 = 2100,
		Packed_11_0 = 2110,
		Packed_12_0 = 2120,
		Packed_13_0 = 2130,
		Packed_14_0 = 2140,
		Packed_15_0 = 2150,
		Packed_15_5 = 2155
	}

	/// <summary>
	/// Print control character of an IBM i spool file.
	/// </summary>
	public enum IbmSpoolFilePrintControlCharacter
	{
		/// <summary>
		/// Values are character codes sent to the host, not a sequence.
		/// </summary>
		None = 78,
		FirstCharacter = 70,
		SkipAndSpaceBefore = 80
	}

	/// <summary>
	/// Line break used in a text file.
	/// </summary>
	public enum TextFileLineBreakType
	{
		None = 0,
		Any = 1,
		CarriageReturn = 2,
		CarriageReturnLineFeed = 3,
		LineFeed = 4,
		NewLine = 5,
		LineFeedCarriageReturn = 6
	}

	/// <summary>
	/// Used to locate internal resources from assemblies such as a list of utilities strings.
	/// </summary>
	public interface IDynamicResource
	{
		/// <summary>
		/// Resource Identifier from IBM i resources.
		/// </summary>
		int ResourceId { get; }
		
		/// <summary>
		/// Retrieving the external resources from assemblies.
		/// </summary>
		/// <param name="context">EMMA Model Context.</param>
		/// <param name="objects">The Array of the objects intending to be loaded.</param>
		/// <returns>Returns a collection of <see cref="T:System.Collections.Generic.KeyValuePair"/>, 
		/// where KeyValue is the Local Identifier of the resource and it's the definition in string[].
		/// Composition of string[] and it's elements are: string parameterName, string parameterPrompt, 
		/// string parameterDescription, Type parameterType, and string helpEnabled</returns>
		System.Collections.Generic.IDictionary<int, string[]> Retrieve(Context context, params IDynamicResource[] objects);
	}

	/// <summary>
	/// Describes an object that has an external resource object, which is loaded on .NET assembly verification process.
	/// </summary>
	public interface IHasResources
	{
		/// <summary>
		/// Its type IDynamicResource object. This object contains the information to load from the external 
		/// resource entry.
		/// </summary>
		IDynamicResource ResourceEngine { get; }
	}

	/// <summary>
	/// Determines when the foreign key values of a relationship are transferred.
	/// </summary>
	public enum RelationshipAutoTransferForeignKeyValues
	{
		/// <summary>
		/// The Context.SubmitChanges operation will perform the action before the update
		/// is written to the database.
		/// </summary>
		BeforeDatabaseUpdate = 0,
				
		/// <summary>
		/// The Context.SubmitChanges operation will perform the action after the update
		/// is written to the database.
		/// </summary>
		AfterDatabaseUpdate
	}

	/// <summary>
	/// Determines for which kinds of relationship actions should the foreign key
	/// values be transferred automatically.
	/// </summary>
	[Flags]
	public enum RelationshipAutoTransferForeignKeyValuesFor
	{
		/// <summary>
		/// The foreign key value will be transferred automatically when a new relation is established. This is the default setting.
		/// </summary>
		NewRelation = 1,

		/// <summary>
		/// The foreign key value will be transferred automatically when an existing relation (has foreign key with non-null value) is
		/// established.
		/// </summary>
		ExistingRelation = 2,
				
		/// <summary>
		/// The foreign key value will be transferred automatically when a relation is removed.
		/// </summary>
		RemovedRelation = 4
	}

	/// <summary>
	/// Specifies where the foreign keys reside.
	/// </summary>
	public enum RelationshipForeignKeysLocation
	{
		/// <summary>
		/// The foreign keys are part of the parent table.
		/// </summary>
		Parent = 0,

		/// <summary>
		/// The foreign keys are part of the child table.
		/// </summary>
		Child
	}

	/// <summary>
	/// When database I/O is performed, the rows that are manipulated must be able to
	/// be identified explicitly. This is normally performed via the primary key of
	/// the table. Since in DALTAVO a primary key field cannot be updated the Relative
	/// Record Number (RRN) for the row is available. It uniquely identifies the row
	/// within the physical file since it is the relative record position, and is
	/// simpler to utilise.
	/// </summary>
	public enum RowIdentityType
	{
		/// <summary>
		/// Use the RRN when available (when used). Use the primary key fields when not available - e.g when creating a new row.
		/// </summary>
		UseRelativeRecordNumberWhenAvailable = 1,

		/// <summary>
		/// Use only the Primary Key fields always - do not use the RRN.
		/// </summary>
		AlwaysUsePrimaryKey
	}
}
