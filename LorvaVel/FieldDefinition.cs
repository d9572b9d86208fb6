/*
 * Holds the metadata of one server field (type, length, decimals, texts, headings, edit code and
 * flags) and builds the matching XComField descriptor. Both name and metadata can be filled in
 * lazily. An unresolved name is mapped through the owning Session by ResolveName. An
 * unsynchronized definition asks the Session to SynchronizeAllFields before any metadata getter
 * returns, and Synchronize then overwrites the values and rebuilds the XComField. Edit codes
 * become a .NET numeric format string, and HelpText fetches help lines from server function
 * LOSY003 and caches them after a successful call.
 */
using System;
using System.Threading;

namespace LorvaVel
{
///<summary>
///Defines the fields passed to and from L servers. 
///
///	FieldDefinition object defines the properties of field - data type, size, name. Once defined, an instance of either
///	the NumericField, BooleanField, CharField, IntegerField or StringField classes can be used to contain a value of that defined field type.
///		
///	Fields are passed to functions or high-performance working lists as IField arrays.
///</summary>
///<seealso cref="IField"/>
///<seealso cref="FieldType"/>
public class FieldDefinition
{
	/// <summary>
	/// Controls how a constructor treats the name. Identifier and Local are taken as already
	/// resolved. Name and DirectlyInstantiatedRepository keep an empty identifier until ResolveName
	/// runs. Only DirectlyInstantiatedRepository is also registered with the session as unresolved.
	/// The char literals become the enum's int codes.
	/// </summary>
	internal enum NameType
	{
		Name						= 'N',
		Identifier					= 'I',
		Local						= 'L',
		DirectlyInstantiatedRepository	= 'R'
	}

	public string Name
	{
		get
		{
			return m_Identifier;
		}
	}

	/// <summary>
	/// Resolves on first access; until then an unresolved definition holds an empty identifier
	/// here.
	/// </summary>
	public string Identifier
	{
		get
		{
			if (m_NameResolved == false)
				ResolveName();
			return m_Identifier;
		}
	}

	/// <summary>
	/// Returns m_Name after resolution, which ResolveName may have replaced with the name the
	/// session hands back.
	/// </summary>
	public string AlternateName
	{
		get
		{
			if (m_NameResolved == false)
				ResolveName();
			return m_Name;
		}
	}

	/// <summary>
	/// Every metadata getter from here on works the same way: an unsynchronized definition first
	/// asks the owning session to synchronize all fields, then the stored value is returned. If
	/// that pass leaves this field unsynchronized, the constructor defaults come back and the next
	/// access asks again.
	/// </summary>
	public FieldType Type
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_Type;
		}
	}

	public int Length
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_Length;
		}
	}
	public int Decimals
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_Decimals;
		}
	}
	public string Description
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_Description;
		}
	}
	public string Label
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_Label;
		}
	}
	/// <summary>
	/// Always three entries; the array itself is returned, so a caller writing into it changes this
	/// definition.
	/// </summary>
	public string[] ColumnHeadings
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_ColumnHeading;
		}
	}
	/// <summary>
	/// A blank ' ' means no edit code and no format string.
	/// </summary>
	public char EditCode
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_EditCode;
		}
	}
	public string EditWord
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_EditWord;
		}
	}
	/// <summary>
	/// The runtime type depends on the constructor: an empty string, a boxed int 0, or whatever
	/// object the caller or Synchronize supplied.
	/// </summary>
	public object DefaultValue
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_DefaultValue;
		}
	}
	public char KeyboardShift
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_KeyboardShift;
		}
	}
	public bool isDbcsCapable
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_DbcsCapable;
		}
	}

	public bool AllowSqlNull
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_AllowSqlnull;
		}
	}
	public bool Unsigned
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_Unsigned;
		}
	}
	public bool DatetimeInUTC
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_DatetimeInUTC;
		}
	}

	public bool AllowLowercase
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_AllowLowercase;
		}
	}
	public bool AllowNull
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_AllowNull;
		}
	}
	public bool FullLengthFillCheck
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_FullLengthFillCheck;
		}
	}
	public bool ValidateName
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_ValidateName;
		}
	}
	public bool AllowBlanks
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_AllowBlanks;
		}
	}
	public bool StoredInUnicode
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_StoredInUnicode;
		}
	}

	/// <summary>
	/// Stays "" unless GenerateEditCodeFormatString recognised the edit code.
	/// </summary>
	internal string FormatString
	{
		get
		{
			if (m_Synchronized == false)
				m_OwnerSession.SynchronizeAllFields();
			return m_FormatString;
		}
	}

	/// <summary>
	/// Number of heading slots that every constructor allocates and that Synchronize writes into by
	/// index.
	/// </summary>
	private const short MaxColumnHeadings				= 3;

	private string m_Name; // as specified by the application
	private string m_Identifier; // actual identifier recognized by the server
	private bool m_NameResolved; // false if ResolveName should actually be called

	private FieldType m_Type;
	private bool m_DbcsCapable;
	private char m_KeyboardShift;
	private int m_Length;
	private int m_Decimals;
	private string m_Description;
	private string m_Label;
	private string[] m_ColumnHeading;
	private char m_EditCode;
	private string m_EditWord;
	private string m_FormatString; // only created when we have an editcode
	private object m_DefaultValue;
	/// <summary>
	/// Help lines cached by HelpText; null until a LOSY003 call returns OK.
	/// </summary>
	private string[] m_Help;
	/// <summary>
	/// True only after a successful LOSY003 call; a failed call leaves it false, so the next
	/// HelpText call goes back to the server.
	/// </summary>
	private bool m_HelpRetrieved;
	/// <summary>
	/// Server messages from the most recent failed help call; replaced on each failure.
	/// </summary>
	private System.Collections.Generic.List<StatusMessage> m_HelpServerMessages;
	private bool m_AllowSqlnull;
	private bool m_Unsigned;
	private bool m_DatetimeInUTC;
	private bool m_AllowLowercase;
	private bool m_AllowNull;
	private bool m_FullLengthFillCheck;
	private bool m_ValidateName;
	private bool m_AllowBlanks;
	private bool m_StoredInUnicode;

	/// <summary>
	/// Back reference used for synchronization, name resolution and the help call; cleared by
	/// RemoveCyclicDependency.
	/// </summary>
	private LorvaVel.Session m_OwnerSession;
	/// <summary>
	/// Only the name-only constructor leaves this false; it becomes true once Synchronize runs.
	/// </summary>
	private bool m_Synchronized;

	/// <summary>
	/// Replaced by each Synchronize and renamed by ResolveName; it is created with the identifier
	/// current at that moment, which is empty while the name is unresolved.
	/// </summary>
	private LorvaVel.XComField m_XComField; // available only after a function is called

	// we must synchronize the Field if it was instantiated by instantiating a function repository

	internal Session Session
	{
		get
		{
			return m_OwnerSession;
		}
	}

	internal bool Synchronized
	{
		get
		{
			return m_Synchronized;
		}
	}

	internal bool NameResolved
	{
		get
		{
			return m_NameResolved;
		}
	}

	internal XComField XComField
	{
		get
		{
			return m_XComField;
		}
	}

	/// <summary>
	/// Drops the session reference so the session and its fields stop pointing at each other.
	/// Afterwards ResolveName, HelpText and the getters of an unsynchronized definition have no
	/// session to call, so this belongs at the end of the definition's use.
	/// </summary>
	internal void RemoveCyclicDependency()
	{
		m_OwnerSession = null;
	}

	/// <summary>
	/// Judges Unicode by field type alone (NChar or NVarchar), not by the StoredInUnicode flag.
	/// </summary>
	internal bool IsUnicode()
	{
		if (m_Synchronized == false)
			m_OwnerSession.SynchronizeAllFields();
		return m_Type == FieldType.NChar || m_Type == FieldType.NVarchar;
	}

	///<summary>Retrieves the server's help text for a field.
	///
	///<para>Calls the LOSY003 table maintenance function to retrieve the server's
	///help text for this field. The first use of this call per processing
	///session will require a server round trip.</para>
	///</summary>
	public string[] HelpText() 
	{
		// A cached successful result is returned without a server round trip.
		if (m_HelpRetrieved == true)
		{
			return m_Help;
		}

		if (m_Synchronized == false)
			m_OwnerSession.SynchronizeAllFields();

		// Get a work-in-progress-checked version of our facility function.
		Function LOSY003 = m_OwnerSession.FunctionByIdentifier("LOSY003");

		// FIELD IN: LopnName - 10 byte string - acceptable NULL,SPACE,0X,UNICODE OK, 00 EDIT (EDITCODE ' '),
		// VALIDATE= ACCEPT=A;B;C;D;E;F;G;H;I;J;K;L;M;N;O;P;Q;R;S;T;U;V;W;X;Y;Z;0;1;2;3;4;5;6;7;8;9;@;#
		//         and, strip trailing blanks

		//This definition of field LopnName needs to always exist - if it does not have the same properties as this one, then we need to synchronize it
		FieldDefinition LopnNameInFieldDef = m_OwnerSession.FieldDefinition("LopnName", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
		FieldDefinition LopnATxtOutFieldDef = m_OwnerSession.FieldDefinition("LopnATxt", FieldType.Alpha, true, 77, "", "", "", "", "", "", false, false);

		// The same field objects are reused for every row; the cursor loop below reads each record
		// into LopnATxtRow[0].
		StringField LopnNameInField = new StringField(LopnNameInFieldDef);
		StringField[] LopnATxtRow = { new StringField(LopnATxtOutFieldDef) };

		// The output list is attached to the function before the call, so the returned rows land
		// in LinesOut: up to 9999 rows of one 77-character text column.
		WorkingList LinesOut = LOSY003.WorkingList("LIST_OUT", 9999, LopnATxtRow);

		LopnNameInField.Value = m_Identifier;
		LOSY003.PassFields(new Field[] { LopnNameInField });

		LOSY003.Call(true);
		// Only return code "OK" counts as success; any other code leaves the flag false and the
		// cache unchanged.
		m_HelpRetrieved = (LOSY003.ReturnCode == "OK");

		if (m_HelpRetrieved)
		{
			// Sized from the row count, then filled in row order by the first/next cursor loop.
			m_Help = new string[LinesOut.NumberOfRows];
			
			int nX = 0;
			// GetFirstRecord returns false for an empty list, which leaves a zero-length help
			// array.
			bool more = LinesOut.GetFirstRecord(LopnATxtRow);
			while (more)
			{
				m_Help[nX++] = LopnATxtRow[0].Value;
				more = LinesOut.GetNextRecord(LopnATxtRow);
			}
		}
		else
		{
			// On failure the messages are kept, and the method returns m_Help unchanged, which is
			// null if no call has ever succeeded.
			m_HelpServerMessages = new System.Collections.Generic.List<StatusMessage>();
			foreach (StatusMessage msg in LOSY003.Messages)
			{
				m_HelpServerMessages.Add(msg);
			}
		}

		return m_Help;
	}

	/// <summary>
	/// Turns the edit code into a .NET custom numeric format with sections positive;negative;zero.
	/// The digit part is "#,#." (comma grouping) or "#.", followed by one '0' per decimal place.
	/// Because a negative section is given, .NET shows no minus sign unless that section supplies
	/// one: N–Q prefix "-", J–M append "-", A–D append "CR", and 1–4 and Z add no sign. A zero
	/// section of "0" prints 0, while "#" prints nothing for zero. Unknown codes give "".
	/// </summary>
	private void GenerateEditCodeFormatString()
	{
		if (m_Synchronized == false)
			m_OwnerSession.SynchronizeAllFields();

		string result;

		switch (m_EditCode)
		{
		case '1': // Numeric with comma   Zero suppressed and CR & DB
			result = "#,#.";
			// Example: with 2 decimals the 4-character "#,#." is padded to width 6, giving
			// "#,#.00". Code '1' then yields "#,#.00;#,#.00;0", and 1234.5 prints as 1,234.50 in
			// an en-US style culture.
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";" + result + ";0";
			break;

		case '2': // Numeric with comma
			result = "#,#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";" + result + ";#";
			break;

		case '3': // Numeric without comma   Zero suppressed & CR & DB.
			result = "#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";" + result + ";0";
			break;

		case '4': // Numeric without comma
			result = "#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";" + result + ";#";
			break;

		case 'A': // Numeric with comma and Trailing CR 
			result = "#,#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";" + result + "CR;0";
			break;

		case 'B': // Numeric with comma and trailing CR  Zeros suppressed 
			result = "#,#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";" + result + "CR;#";
			break;

		case 'C': // Numeric without comma and Trailing CR 
			result = "#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";" + result + "CR;0";
			break;

		case 'D': // Numeric without comma and trailing CR  Zeros suppressed 
			result = "#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";" + result + "CR;#";
			break;

		case 'J': // Numeric with comma and Trailing DB 
			result = "#,#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			// Trailing minus: with 2 decimals, -12 prints as 12.00-.
			m_FormatString = result + ";" + result + "-;0";
			break;

		case 'K': // Numeric with comma and trailing DB  Zeros suppressed 
			result = "#,#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";" + result + "-;#";
			break;

		case 'L': // Numeric without comma and Trailing DB 
			result = "#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";" + result + "-;0";
			break;

		case 'M': // Numeric without comma and trailing DB  Zeros suppressed 
			result = "#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";" + result + "-;#";
			break;

		case 'N': // Numeric with comma and Leading DB 
			result = "#,#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			// Leading minus: with 2 decimals, -1234.5 prints as -1,234.50.
			m_FormatString = result + ";-" + result + ";0";
			break;

		case 'O': // Numeric with comma and Leading DB  Zeros suppressed 
			result = "#,#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";-" + result + ";#";
			break;

		case 'P': // Numeric without comma and Leading DB 
			result = "#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";-" + result + ";0";
			break;

		case 'Q': // Numeric without comma and Leading DB  Zeros suppressed 
			result = "#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";-" + result + ";#";
			break;

		case 'W': // Slash editting MM/DD/YYYY 
			// Picks a digit mask by field length; any length not listed falls to the default mask.
			switch (m_Length)
			{
			case 5:
				// MM/DD
				m_FormatString = "#0/000";
				break;
			case 6:
				// M/DD/YY
				m_FormatString = "###0/00";
				break;
			case 7:
				// M/DD/YYY
				m_FormatString = "###0/000";
				break;
			case 8:
				// MM/DD/YY
				m_FormatString = "###0/00/00";
				break;
			default:
				// MM/DD/YYYY
				m_FormatString = "###0/00/00";
				break;
			}
			m_FormatString.Replace("/", Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator);
			break;

		case 'Y': // Slash editing YYYY/MM/DD
			// Picks a digit mask by field length; any length not listed falls to the default mask.
			switch (m_Length)
			{
			case 3:
				// YY/M
				m_FormatString = "#0/0";
				break;
			case 4:
				// YY/MM
				m_FormatString = "#0/00";
				break;
			case 5:
				// YY/MM/D
				m_FormatString = "#0/00/0";
				break;
			case 6:
				// YY/MM/DD
				m_FormatString = "#0/00/00";
				break;
			case 7:
				// YYY/MM/DD
				m_FormatString = "##0/00/00";
				break;
			case 8:
				// YYYY/MM/DD  MM/YYYY
				m_FormatString = "##/00/0000";
				break;
			default:
				// YYYY/MM/DD
				m_FormatString = "#0/00/0000";
				break;
			}
			m_FormatString.Replace("/", Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator);
			break;

		// Produces exactly the same format as code '4'.
		case 'Z': // N.N out of N.d
			result = "#.";
			result = result.PadRight(m_Decimals + result.Length, '0');
			m_FormatString = result + ";" + result + ";#";
			break;

		default:
			m_FormatString = "";
			break;
		}
	}

	// This constructor constructs a fake not-synchronized field to get around a bug in the server
	// which causes it to send back the entire returnset in prelimrows if too many columns are requested
	// (without this hack the server returns a call error instead)
	
	internal FieldDefinition (Session session, string name, NameType nameType)
	{
		// Identifier and Local names serve as the server identifier verbatim; the other kinds wait
		// for ResolveName.
		if ((nameType == NameType.Identifier) || (nameType == NameType.Local))
		{
			m_Name = name;
			m_Identifier = name;
			m_NameResolved = true;
		}
		else
		{
			m_Name = name;
			m_Identifier = "";
			m_NameResolved = false;
			if (nameType == NameType.DirectlyInstantiatedRepository)
				session.AddUnresolvedName(name);
		}
		// Metadata starts blank or zero, m_Synchronized stays false and no XComField is built. The
		// first metadata getter therefore routes this definition through the session's
		// synchronization.
		m_Type = default(FieldType);
		m_KeyboardShift = ' ';
		m_DbcsCapable = false;
		m_Length = 0;
		m_Decimals = 0;
		m_Description = "";
		m_Label = "";
		m_ColumnHeading = new string[MaxColumnHeadings];
		for (short i = 0; i < MaxColumnHeadings; ++i)
			m_ColumnHeading[i] = "";
		m_EditCode = ' ';
		m_EditWord = "";
		m_FormatString = "";
		m_DefaultValue = "";
		m_HelpRetrieved = false;
		m_Unsigned = false;
		m_AllowSqlnull = false;
		m_DatetimeInUTC = false;
		m_AllowLowercase = false;
		m_AllowNull = false;
		m_FullLengthFillCheck = false;
		m_ValidateName = false;
		m_AllowBlanks = false;
		m_StoredInUnicode = false;

		m_OwnerSession = session;
		m_Synchronized = false;

		m_XComField = null;
	}

	/// <summary>
	/// Minimal synchronized definition with a given type and length and no decimals. The name
	/// doubles as description, label and first heading, and the XComField is built at once.
	/// </summary>
	internal FieldDefinition (Session session, string name, NameType nameType, 
		FieldType type, int length, short shortCharCutOff)
	{
		if ((nameType == NameType.Identifier) || (nameType == NameType.Local))
		{
			m_Name = name;
			m_Identifier = name;
			m_NameResolved = true;
		}
		else
		{
			m_Name = name;
			m_Identifier = "";
			m_NameResolved = false;
			if (nameType == NameType.DirectlyInstantiatedRepository)
				session.AddUnresolvedName(name);
		}
		m_Type = type;
		m_KeyboardShift = ' ';
		m_DbcsCapable = false;
		m_Length = length;
		m_Decimals = 0;
		m_Description = name;
		m_Label = name;
		m_ColumnHeading = new string[MaxColumnHeadings];
		m_ColumnHeading[0] = name;
		m_ColumnHeading[1] = "";
		m_ColumnHeading[2] = "";
		m_EditCode = ' ';
		m_EditWord = "";
		m_FormatString = "";
		m_DefaultValue = "";
		m_HelpRetrieved = false;
		m_Unsigned = false;
		m_AllowSqlnull = false;
		m_DatetimeInUTC = false;
		m_AllowLowercase = false;
		m_AllowNull = false;
		m_FullLengthFillCheck = false;
		m_ValidateName = false;
		m_AllowBlanks = false;
		m_StoredInUnicode = false;

		m_OwnerSession = session;
		m_Synchronized = true;

		// The descriptor receives the type's enum code as a char; shortCharCutOff goes only to the
		// descriptor and is not kept on this object.
		m_XComField = new XComField(m_Identifier, (char)m_Type, m_DbcsCapable, m_KeyboardShift, m_Length, m_Decimals, m_AllowSqlnull, m_Unsigned, m_DatetimeInUTC, shortCharCutOff, m_StoredInUnicode);
	}

	/// <summary>
	/// Variant with texts and headings. A DBCS-capable field gets keyboard shift 'O', otherwise a
	/// blank shift.
	/// </summary>
	internal FieldDefinition (Session session, string name, NameType nameType, FieldType type, 
		bool dbcsCapable, int length, string description, string label,
		string columnHeading1, string columnHeading2, 
		string columnHeading3, string defaultValue, 
		bool allowSqlnull, bool datetimeInUTC, short shortCharCutOff)
	{
		if ((nameType == NameType.Identifier) || (nameType == NameType.Local))
		{
			m_Name = name;
			m_Identifier = name;
			m_NameResolved = true;
		}
		else
		{
			m_Name = name;
			m_Identifier = "";
			m_NameResolved = false;
			if (nameType == NameType.DirectlyInstantiatedRepository)
				session.AddUnresolvedName(name);
		}
		m_Type = type;
		m_KeyboardShift = (dbcsCapable == true) ? 'O' : ' ';
		m_DbcsCapable = dbcsCapable;
		m_Length = length;
		m_Decimals = 0;
		m_Description = description;
		m_Label = label;
		m_ColumnHeading = new string[MaxColumnHeadings];
		m_ColumnHeading[0] = columnHeading1;
		m_ColumnHeading[1] = columnHeading2;
		m_ColumnHeading[2] = columnHeading3;
		m_EditCode = ' ';
		m_EditWord = "";
		m_FormatString = "";
		m_DefaultValue = defaultValue;
		m_HelpRetrieved = false;
		m_Unsigned = false;
		m_AllowSqlnull = allowSqlnull;
		m_DatetimeInUTC = datetimeInUTC;
		m_AllowLowercase = false;
		m_AllowNull = false;
		m_FullLengthFillCheck = false;
		m_ValidateName = false;
		m_AllowBlanks = false;
		m_StoredInUnicode = false;

		m_OwnerSession = session;
		m_Synchronized = true;

		m_XComField = new XComField(m_Identifier, (char)m_Type, m_DbcsCapable, m_KeyboardShift, m_Length, m_Decimals, m_AllowSqlnull, m_Unsigned, m_DatetimeInUTC, shortCharCutOff, m_StoredInUnicode);
	}

	/// <summary>
	/// Variant that takes every flag from the caller. DBCS capability is derived from the keyboard
	/// shift instead of being passed in, and is true only for shifts J, E, O, G or U.
	/// </summary>
	internal FieldDefinition (Session session, string name, NameType nameType,
		FieldType type, char keyboardShift, int length, string description, string label, 
		string columnHeading1, string columnHeading2, 
		string columnHeading3, string defaultValue,
		bool allowSqlnull, bool datetimeInUTC,
		bool allowLowercase, bool allowNull, bool fullLengthFillCheck, bool validateName, bool allowBlanks,
		short shortCharCutOff, bool storedAsUnicode)
	{
		if ((nameType == NameType.Identifier) || (nameType == NameType.Local))
		{
			m_Name = name;
			m_Identifier = name;
			m_NameResolved = true;
		}
		else
		{
			m_Name = name;
			m_Identifier = "";
			m_NameResolved = false;
			if (nameType == NameType.DirectlyInstantiatedRepository)
				session.AddUnresolvedName(name);
		}
		m_Type = type;
		m_KeyboardShift = keyboardShift;
		if(keyboardShift == 'J' || keyboardShift == 'E' ||
			keyboardShift == 'O' || keyboardShift == 'G' ||
			keyboardShift == 'U')
		{
			m_DbcsCapable = true;
		}
		else
		{
			m_DbcsCapable = false;
		}
		m_Length = length;
		m_Decimals = 0;
		m_Description = description;
		m_Label = label;
		m_ColumnHeading = new string[MaxColumnHeadings];
		m_ColumnHeading[0] = columnHeading1;
		m_ColumnHeading[1] = columnHeading2;
		m_ColumnHeading[2] = columnHeading3;
		m_EditCode = ' ';
		m_EditWord = "";
		m_FormatString = "";
		m_DefaultValue = defaultValue;
		m_HelpRetrieved = false;
		m_Unsigned = false;
		m_AllowSqlnull = allowSqlnull;
		m_DatetimeInUTC = datetimeInUTC;
		m_AllowLowercase = allowLowercase;
		m_AllowNull = allowNull;
		m_FullLengthFillCheck = fullLengthFillCheck;
		m_ValidateName = validateName;
		m_AllowBlanks = allowBlanks;
		m_StoredInUnicode = storedAsUnicode;

		m_OwnerSession = session;
		m_Synchronized = true;

		m_XComField = new XComField(m_Identifier, (char)m_Type, m_DbcsCapable, m_KeyboardShift, m_Length, m_Decimals, m_AllowSqlnull, m_Unsigned, m_DatetimeInUTC, shortCharCutOff, m_StoredInUnicode);
	}

	/// <summary>
	/// Numeric variant with decimals. The default value is a boxed int 0, and the name fills
	/// description, label and first heading.
	/// </summary>
	internal FieldDefinition (Session session, string name, NameType nameType, 
		FieldType type, int length, int decimals, short shortCharCutOff)
	{
		if ((nameType == NameType.Identifier) || (nameType == NameType.Local))
		{
			m_Name = name;
			m_Identifier = name;
			m_NameResolved = true;
		}
		else
		{
			m_Name = name;
			m_Identifier = "";
			m_NameResolved = false;
			if (nameType == NameType.DirectlyInstantiatedRepository)
				session.AddUnresolvedName(name);
		}
		m_Type = type;
		m_KeyboardShift = ' ';
		m_DbcsCapable = false;
		m_Length = length;
		m_Decimals = decimals;
		m_Description = name;
		m_Label = name;
		m_ColumnHeading = new string[MaxColumnHeadings];
		m_ColumnHeading[0] = name;
		m_ColumnHeading[1] = "";
		m_ColumnHeading[2] = "";
		m_EditCode = ' ';
		m_EditWord = "";
		m_FormatString = "";
		m_DefaultValue = (object)0;
		m_HelpRetrieved = false;
		m_Unsigned = false;
		m_AllowSqlnull = false;
		m_DatetimeInUTC = false;
		m_AllowLowercase = false;
		m_AllowNull = false;
		m_FullLengthFillCheck = false;
		m_ValidateName = false;
		m_AllowBlanks = false;
		m_StoredInUnicode = false;

		m_OwnerSession = session;
		m_Synchronized = true;

		m_XComField = new XComField(m_Identifier, (char)m_Type, m_DbcsCapable, m_KeyboardShift, m_Length, m_Decimals, m_AllowSqlnull, m_Unsigned, m_DatetimeInUTC, shortCharCutOff, m_StoredInUnicode);
	}

	/// <summary>
	/// Adds an edit code and edit word. m_FormatString is not preset here because
	/// GenerateEditCodeFormatString assigns it on every path, including "" for codes it does not
	/// know.
	/// </summary>
	internal FieldDefinition (Session session, string name, NameType nameType,
		FieldType type, int length, int decimals, 
		string description, string label, 
		string columnHeading1, string columnHeading2, 
		string columnHeading3, char editCode, 
		string editWord, object defaultValue,
		bool allowSqlnull, short shortCharCutOff)
	{
		if ((nameType == NameType.Identifier) || (nameType == NameType.Local))
		{
			m_Name = name;
			m_Identifier = name;
			m_NameResolved = true;
		}
		else
		{
			m_Name = name;
			m_Identifier = "";
			m_NameResolved = false;
			if (nameType == NameType.DirectlyInstantiatedRepository)
				session.AddUnresolvedName(name);
		}
		m_Type = type;
		m_KeyboardShift = ' ';
		m_DbcsCapable = false;
		m_Length = length;
		m_Decimals = decimals;
		m_Description = description;
		m_Label = label;
		m_ColumnHeading = new string[MaxColumnHeadings];
		m_ColumnHeading[0] = columnHeading1;
		m_ColumnHeading[1] = columnHeading2;
		m_ColumnHeading[2] = columnHeading3;
		m_EditCode = editCode;
		m_EditWord = editWord;
		m_DefaultValue = defaultValue;
		m_HelpRetrieved = false;
		m_Unsigned = false;
		m_AllowSqlnull = allowSqlnull;
		m_DatetimeInUTC = false;
		m_AllowLowercase = false;
		m_AllowNull = false;
		m_FullLengthFillCheck = false;
		m_ValidateName = false;
		m_AllowBlanks = false;
		m_StoredInUnicode = false;

		m_OwnerSession = session;
		m_Synchronized = true;

		m_XComField = new XComField(m_Identifier, (char)m_Type, m_DbcsCapable, m_KeyboardShift, m_Length, m_Decimals, m_AllowSqlnull, m_Unsigned, m_DatetimeInUTC, shortCharCutOff, m_StoredInUnicode);
		// m_Synchronized is already true here, so GenerateEditCodeFormatString reads the fields
		// just set and does not call back into the session.
		GenerateEditCodeFormatString();
	}

	/// <summary>
	/// Same as the previous variant plus allowNull and fullLengthFillCheck; it takes no cut-off and
	/// passes 0 to the XComField.
	/// </summary>
	internal FieldDefinition (Session session, string name, NameType nameType, 
		FieldType type, int length, int decimals, string description, string label,
		string columnHeading1, string columnHeading2, string columnHeading3, char editCode, 
		string editWord, object defaultValue, bool allowSqlnull,
		bool allowNull, bool fullLengthFillCheck)
	{
		if ((nameType == NameType.Identifier)||(nameType == NameType.Local))
		{
			m_Name = name;
			m_Identifier = name;
			m_NameResolved = true;
		}
		else
		{
			m_Name = name;
			m_Identifier = "";
			m_NameResolved = false;
			if (nameType == NameType.DirectlyInstantiatedRepository)
				session.AddUnresolvedName(name);
		}
		m_Type = type;
		m_KeyboardShift = ' ';
		m_DbcsCapable = false;
		m_Length = length;
		m_Decimals = decimals;
		m_Description = description;
		m_Label = label;
		m_ColumnHeading = new string[MaxColumnHeadings];
		m_ColumnHeading[0] = columnHeading1;
		m_ColumnHeading[1] = columnHeading2;
		m_ColumnHeading[2] = columnHeading3;
		m_EditCode = editCode;
		m_EditWord = editWord;
		m_DefaultValue = defaultValue;
		m_HelpRetrieved = false;
		m_Unsigned = false;
		m_AllowSqlnull = allowSqlnull;
		m_DatetimeInUTC = false;
		m_AllowLowercase = false;
		m_AllowNull = allowNull;
		m_FullLengthFillCheck = fullLengthFillCheck;
		m_ValidateName = false;
		m_AllowBlanks = false;
		m_StoredInUnicode = false;

		m_OwnerSession = session;
		m_Synchronized = true;

		m_XComField = new XComField(m_Identifier, (char)m_Type, m_DbcsCapable, m_KeyboardShift, m_Length, m_Decimals, m_AllowSqlnull, m_Unsigned, m_DatetimeInUTC, 0, m_StoredInUnicode);
		GenerateEditCodeFormatString();
	}
	// The constructors below are primarily for synchronized fields (created with the function
	// repository but not the session repository e.g. if we don't know the var length cutoff chars
	// so in this case don't want to make up our own default
	
	internal FieldDefinition (Session session, string name, NameType nameType, int length, bool unsigned, 
		short shortCharCutOff)
	{
		if ((nameType == NameType.Identifier)||(nameType == NameType.Local))
		{
			m_Name = name;
			m_Identifier = name;
			m_NameResolved = true;
		}
		else
		{
			m_Name = name;
			m_Identifier = "";
			m_NameResolved = false;
			if (nameType == NameType.DirectlyInstantiatedRepository)
				session.AddUnresolvedName(name);
		}
		// Always an Integer field with no decimals and a default value of 0.
		m_Type = FieldType.Integer;
		m_KeyboardShift = ' ';
		m_DbcsCapable = false;
		m_Length = length;
		m_Decimals = 0;
		m_Description = name;
		m_Label = name;
		m_ColumnHeading = new string[MaxColumnHeadings];
		m_ColumnHeading[0] = name;
		m_ColumnHeading[1] = "";
		m_ColumnHeading[2] = "";
		m_EditCode = ' ';
		m_EditWord = "";
		m_FormatString = "";
		m_DefaultValue = (object)0;
		m_HelpRetrieved = false;
		// Integers don't allow nulls, full length fill, or uppercase only
		m_AllowLowercase = false;
		m_AllowNull = false;
		m_FullLengthFillCheck = false;
		m_ValidateName = false;
		m_AllowBlanks = false;
		m_StoredInUnicode = false;
		// Integers may have a sign byte
		if (length > 1)
			m_Unsigned = false;
		else
			m_Unsigned = unsigned;
		// The unsigned choice just made keeps the caller's flag only when the length is 1 or less.
		// A length of 4 with unsigned true is stored as signed.
		m_AllowSqlnull = false;
		m_DatetimeInUTC = false;

		m_OwnerSession = session;
		m_Synchronized = true;

		m_XComField = new XComField(m_Identifier, (char)m_Type, m_DbcsCapable, m_KeyboardShift, m_Length, m_Decimals, m_AllowSqlnull, m_Unsigned, m_DatetimeInUTC, shortCharCutOff, m_StoredInUnicode);
	}

	// we're inconsistent about the order of unsigned/description here 
	// because XComFieldToField calls this version while the public one was done the other way

	internal FieldDefinition (Session session, string name, NameType nameType, int length, 
		bool unsigned, string description, string label,
		string columnHeading1, string columnHeading2, string columnHeading3,
		char editCode, string editWord, object defaultValue,
		bool allowSqlnull, short shortCharCutOff)
	{
		if ((nameType == NameType.Identifier)||(nameType == NameType.Local))
		{
			m_Name = name;
			m_Identifier = name;
			m_NameResolved = true;
		}
		else
		{
			m_Name = name;
			m_Identifier = "";
			m_NameResolved = false;
			if (nameType == NameType.DirectlyInstantiatedRepository)
				session.AddUnresolvedName(name);
		}
		// Integer variant with texts, headings, edit code and default value. As in the previous
		// variant, the unsigned flag survives only for lengths up to 1, and the format string is
		// built from the edit code at the end.
		m_Type = FieldType.Integer;
		m_KeyboardShift = ' ';
		m_DbcsCapable = false;
		m_Length = length;
		m_Decimals = 0;
		m_Description = description;
		m_Label = label;
		m_ColumnHeading = new string[MaxColumnHeadings];
		m_ColumnHeading[0] = columnHeading1;
		m_ColumnHeading[1] = columnHeading2;
		m_ColumnHeading[2] = columnHeading3;
		m_EditCode = editCode;
		m_EditWord = editWord;
		m_DefaultValue = defaultValue;
		m_HelpRetrieved = false;
		// Integers don't allow nulls, full length fill, or uppercase only
		m_AllowLowercase = false;
		m_AllowNull = false;
		m_FullLengthFillCheck = false;
		m_ValidateName = false;
		m_AllowBlanks = false;
		m_StoredInUnicode = false;
		// Integers may have a sign byte
		if (length > 1)
			m_Unsigned = false;
		else
			m_Unsigned = unsigned;
		m_AllowSqlnull = allowSqlnull;
		m_DatetimeInUTC = false;

		m_OwnerSession = session;
		m_Synchronized = true;

		m_XComField = new XComField(m_Identifier, (char)m_Type, m_DbcsCapable, m_KeyboardShift, m_Length, m_Decimals, m_AllowSqlnull, m_Unsigned, m_DatetimeInUTC, shortCharCutOff, m_StoredInUnicode);
		GenerateEditCodeFormatString();
	}

	/// <summary>
	/// Asks the session once for the resolved pair and overwrites both m_Name and m_Identifier. The
	/// XComField, built earlier with an empty identifier, is renamed to match, and later calls do
	/// nothing.
	/// </summary>
	internal void ResolveName()
	{
		if (m_NameResolved == false)
		{
			m_OwnerSession.ResolveNames(m_Name, out m_Name, out m_Identifier);

			if (m_XComField != null)
			{
				m_XComField.Name = m_Identifier;
			}

			m_NameResolved = true;
		}
	}

	/// <summary>
	/// Overwrites all metadata with the supplied server values, marks the definition synchronized
	/// and replaces the XComField with one built from the new values. The name fields and
	/// m_NameResolved are left alone, so the new descriptor uses whatever identifier is current.
	/// Headings are written into the existing three-slot array that every constructor allocates.
	/// </summary>
	internal void Synchronize(FieldType type, char keyboardShift, int length, int decimals,
		string description, string label, string columnHeading1,
		string columnHeading2, string columnHeading3, char editCode, string editWord, string defaultValue,
		bool allowSqlnull, bool unsigned, bool datetimeInUTC, bool allowLowercase, bool allowNull,
		bool fullLengthFillCheck, bool validateName, bool allowBlanks, short shortCharCutOff, bool storedInUnicode)
	{
		m_Type = type;
		if(keyboardShift == 'J' || keyboardShift == 'E' ||
			keyboardShift == 'O' || keyboardShift == 'G' ||
			keyboardShift == 'U')
		{
			m_DbcsCapable = true;
		}
		else
		{
			m_DbcsCapable = false;
		}
		m_KeyboardShift = keyboardShift;
		m_Length = length;
		m_Decimals = decimals;
		m_Description = description;
		m_Label = label;
		m_ColumnHeading[0] = columnHeading1;
		m_ColumnHeading[1] = columnHeading2;
		m_ColumnHeading[2] = columnHeading3;
		m_EditCode = editCode;
		m_EditWord = editWord;
		m_DefaultValue = defaultValue;
		m_Unsigned = unsigned;
		m_AllowSqlnull = allowSqlnull;
		m_DatetimeInUTC = datetimeInUTC;
		m_AllowLowercase = allowLowercase;
		m_AllowNull = allowNull;
		m_FullLengthFillCheck = fullLengthFillCheck;
		m_ValidateName = validateName;
		m_AllowBlanks = allowBlanks;
		m_StoredInUnicode = storedInUnicode;
		// Set before GenerateEditCodeFormatString runs, so that method does not call the session's
		// synchronization again.
		m_Synchronized = true;

		m_XComField = new XComField(m_Identifier, (char)m_Type, m_DbcsCapable, m_KeyboardShift, m_Length, m_Decimals, m_AllowSqlnull, m_Unsigned, m_DatetimeInUTC, shortCharCutOff, m_StoredInUnicode);

		// With a blank edit code the previous format string is kept rather than cleared.
		if (editCode != ' ')
			GenerateEditCodeFormatString();
	}

	/// <summary>
	/// One-line summary for logs; the type is printed as its enum code in hex, padded to width 2.
	/// </summary>
	internal string LogString()
	{
		return String.Format("Name={0} Identifier={1} Type={2,2:X} DBCS={3} Len={4} Dec={5} Sync={6}",
			m_Name, m_Identifier, m_Type, m_DbcsCapable, m_Length, m_Decimals, m_Synchronized);
	}

	/// <summary>
	/// Companion log summary with the descriptive texts, the edit settings and the three headings.
	/// </summary>
	internal string LogStringExtra()
	{
		return String.Format("Desc={0} Label={1} Ecod={2} Ewrd={3} DefV={4} Uns={5} Null={6} UTC={7} col1={8} col2={9} col3={10}",
			m_Description, m_Label, m_EditCode, m_EditWord, m_DefaultValue, m_Unsigned, m_AllowSqlnull, m_DatetimeInUTC,
			m_ColumnHeading[0], m_ColumnHeading[1], m_ColumnHeading[2]);
	}

}
}
