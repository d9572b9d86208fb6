using System;

namespace LorvaVel.EntityModel
{
	/// <summary>
	/// It specify the field on which the Complete and Remove utilities 
	/// should depend to determine if the record is filled or not (empty 
	/// in a new record or contains data when an entry is to be amended)
	/// </summary>
	[Flags]
	public enum InputAttributes
	{
		/// <summary>
		/// It indicates that the Complete utility should not be concerned 
		/// whether the field contains data or not ( default)
		/// </summary>
		None = 0,

		/// <summary>
		/// It indicates that the field is nullable in the database 
		/// (which typically corresponds to AllowNull=true). The Complete utility
		/// ignores this attribute, but utilities such as Remove do use it.
		/// UI code generators can also use this attribute to determine if a database NULL value 
		/// can be supported.
		/// </summary>
		AllowDbNull = 1,

		/// <summary>
		/// It indicates that the parameter can contain an unsigned number. If the Unsigned attribute is absent, 
		/// the parameter can contain a signed value.
		/// </summary>
		Unsigned = 2,

		/// <summary>
		/// (For DATETIME fields) This attribute causes the dates to be regarded and treated as being UTC instead of 
		/// local times in .NET. UTC times have no daylight saving issues
		/// </summary>
		DateTimeInUtc = 4,

		/// <summary>
		/// It indicates that the parameter accepts lower case letters
		/// </summary>
		AllowLowercase = 8,

		/// <summary>
		/// If AllowNull is defined and the Complete Utility determines 
		/// that a parameter is not dimensioned with AllowNull (for 
		/// instance, its name does not end with a percent(%)), 
		/// the utility terminates and displays an error message.
		/// </summary>
		AllowNull = 16,

		/// <summary>
		/// Its absence implies that the parameter must be completely filled. 
		/// If the flag is set, the RECORD_FILLED routine considers the parameter as filled when 
		/// it contains at least one character. This attribute makes sense only when the 
		/// parameter is a Character.
		/// </summary>
		FullLengthFillCheck = 32,

		/// <summary>
		/// It specifies that RECORD_FILLED must check that a character parameter is 
		/// not keyed as an invalid Object name. This attribute makes sense only when the 
		/// parameter is a Character.
		/// </summary>
		ShouldValidateName = 64,

		/// <summary>
		/// Its presence specifies that the field may contain spaces. If the 
		/// FLD_BLANK_ALLOWED attribute is present, the RECORD_FILLED 
		/// routine considers the field as non filled if the field is entirely blank, even 
		/// if the FLD_FULL_LENGTH_FILL_CHECK attribute is set. 
		/// </summary>
		AllowBlanks = 128,

		/// <summary>
		/// Field is Unicode.
		/// </summary>
		Unicode = 256
	}

	/// <summary>
	/// Describes the type of a Field
	/// </summary>
	public enum FieldType { Alpha = 0, Packed = 1, Signed = 2, String = 3, Clob = 4, Integer = 5, Float = 6, Datetime = 7, Time = 8, Date = 9, Binary = 10, Varbinary = 11, Blob = 12, Boolean = 13, NChar = 14, NVarchar = 15 }; 
}
