namespace LorvaVel
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Class IBMi3GLCall is used to execute i5,iSeries,AS/400 3GL programs that have
	/// parameters with
	/// direction set to either input or output or both.
	/// </summary>
	internal class IBMi3GLCall
	{
		/// <summary>
		/// The  program used to call an i5,iSeries,AS/400 program .
		/// </summary>
		private Function m_Program;
		/// <summary>
		/// To hold the number of parameter passed
		/// </summary>
		private short m_TotalFields;

		/// <summary>
		/// The fields holds data of type Character pass or returned to the i5,iSeries,AS/400
		/// program
		/// </summary>
		private StringField[] m_StringField;

		/// <summary>
		/// The fields hold data of types Packed-1-5,2-5,4-2,4-5,4-9,7-4,9-5,15-2,15-5
		/// pass or return to the i5,iSeries,AS/400 program
		/// 
		/// </summary>
		private DecimalField[] m_DecimalField;

		/// <summary>
		/// A List to hold the output parameters
		/// </summary>
		private List<Field> m_ExchangeListOut;

		/// <summary>
		/// A List to hold the input parameters 
		/// </summary>
		private List<Field> m_ExchangeListIn;

		/// <summary>
		/// The session the program and a working list will use.
		/// </summary>
		private Session m_OwnerSession;
		/// <summary>
		/// A list of status messages.
		/// </summary>
		private List<StatusMessage> m_Messages;
		/// <summary>
		/// The Return code for the last command.
		/// </summary>
		private string m_ReturnCode;
		/// <summary>
		/// A multilingual store of strings.
		/// </summary>
		private MultilingualString m_Strings;
		/// <summary>
		/// A log to log progress on the connection and commands to the IBM i server.
		/// </summary>
		private Logger m_Log;
		/// <summary>
		/// Create an instance of class IBMi3GLCall and initialise an instance of the
		/// field supplying the owner session .
		/// </summary>
		/// <param name="totalFields">
		/// The total number of parameters 
		/// </param>
		/// <param name="session">
		/// The session the program IBMi3GLCall will use.
		/// </param>
		internal IBMi3GLCall(short totalFields,Session session,MultilingualString strings, Logger log)
		{	
			// All parameters of the call are exchanged through the single server function LOSY015,
			// which is resolved once here and reused by every AddField and by Call.
			m_Program = session.FunctionByIdentifier("LOSY015");
			m_TotalFields = totalFields;
			// Both arrays are sized to totalFields and indexed by fieldNumber - 1, so field
			// numbers must run from 1 to totalFields or the indexing throws. A slot is filled in
			// only one of the two arrays, depending on the field's type.
			m_StringField = new StringField[totalFields];
			m_DecimalField = new DecimalField[totalFields];
			m_ExchangeListOut = new List<Field>();
			m_ExchangeListIn = new List<Field>();
			m_OwnerSession = session;
			m_ReturnCode = "";
			m_Messages = new List<StatusMessage>();
			m_Strings = strings;
			m_Log = log;
		}

		/// <summary>
		/// Gets the return code for the last command. If a communication or database failure occurs, then
		/// the command returns a value of 4, indicating that FunctionExecutionFailedException has been raised.
		/// </summary>
		/// <value>
		/// The return code for the last command executed over this session;
		/// 0 = Normal completion,
		/// 4 = Command processing included a call to
		/// FunctionExecutionFailedException 
		/// </value>
		public string ReturnCode
		{
			get { return m_ReturnCode; }
		}

		/// <summary>
		/// Gets the list of messages reported for this interaction with the IBM i.
		/// </summary>
		/// <value>The message.</value>
		public List<StatusMessage> Messages
		{
			get { return m_Messages; }
		}

		/// <summary>
		/// Add Fields that will be passed to or returned from a call to an i5,iSeries,AS/400
		/// Program
		/// </summary>
		/// <param name="fieldNumber">
		/// The parameter number
		/// </param>
		/// <param name="type">
		/// The Parameter type defined my enumerator IBMi3GLCallTypes.
		/// The following types are supported:ITypeALPHA as defined in the
		/// IBMi3GLCallTypes enumeration 
		/// Packed-1-5,Packed-2-5,Packed-4-0,Packed-4-2,Packed-4-5,Packed-4-9,
		/// Packed-7-0,Packed-9-3,Packed_9-5,Packed_15-0,Packed_15_5
		/// </param>
		/// <param name="direction">
		/// The input or output parameter in enumeration IBMiParameterDirection.
		/// </param>
		/// <param name="value">
		/// The value to be passed to an i5,iSeries,AS/400 program.
		/// </param>
		public  void AddField(short fieldNumber, IBMi3GLCallTypes type
			,IBMiParameterDirection direction, string value)
		{
			string identifier;

			// The field number is formatted in hexadecimal, so parameter 10 gives "LOPNATYPE" and
			// parameter 16 gives "LOPN10TYPE". Each number therefore maps to its own server field
			// name.
			identifier = string.Format("LOPN{0:X}TYPE", fieldNumber);
			m_OwnerSession.FieldDefinitionByIdentifier(identifier, FieldType.Alpha, false, 6, "", "", "", "", "", "", false, false);
		    StringField subField = m_Program.StringField(identifier);
			
		    if (type == IBMi3GLCallTypes.Alpha)
			{
				// The six-character descriptor is the direction character, 'A' for alpha, then a
				// length of 256 and 0 decimal places, e.g. direction 'I' gives "IA2560".
				subField.Value = string.Format("{0}A2560", (char)direction);

				identifier = string.Format("LOPN{0:X}CHAR", fieldNumber);
				m_OwnerSession.FieldDefinitionByIdentifier(identifier, FieldType.Alpha, true, 256, "", "", "", "", "", "", false, false);
				m_StringField[fieldNumber - 1] = m_Program.StringField(identifier);

				// The length check comes after the field has been defined and bound, so a value
				// that is too long still leaves the definition in place before the exception is
				// raised.
				if (value.Length > 256)
				{
					throw new InvalidDataLengthForServerFieldException(m_Strings,"value" + fieldNumber);
				}

				m_StringField[fieldNumber - 1].Value = value;
				// The descriptor is always sent, even for output-only fields, so the server learns
				// every parameter's shape. It is queued before the value, so the descriptor and
				// value of each parameter sit next to each other in the outgoing list.
				m_ExchangeListOut.Add(subField);

				if (direction == IBMiParameterDirection.InputOnly)
				{
					m_ExchangeListOut.Add(m_StringField[fieldNumber - 1]);
				}
				else if (direction == IBMiParameterDirection.OutputOnly)
				{
					m_ExchangeListIn.Add(m_StringField[fieldNumber - 1]);
				}
				else
				{
					m_ExchangeListOut.Add(m_StringField[fieldNumber - 1]);
					m_ExchangeListIn.Add(m_StringField[fieldNumber - 1]);
				}
			}
			else
			{
				char typ;		
				
				// The enumeration value encodes the field format: values below 2000 are treated as
				// zoned ('S') and the rest as packed ('P'). The last digit gives the decimal
				// places and the hundreds and tens digits give the total digits.
				if ((int) type < 2000)
				{
					typ = 'S';
				}
				else
				{
					typ = 'P';
				}
					
				// For example, a value of 2155 would give 'P', 15 digits and 5 decimals, producing
				// the descriptor "IP0155" for an input field.
				var totalCharacters = ((int) type % 1000) / 10;
				var decimalPlaces = (int) type % 10;

				subField.Value = string.Format("{0}{1}{2:D3}{3}", (char)direction, typ, totalCharacters, decimalPlaces);
				identifier = string.Format("LOPN{0:X}P309", fieldNumber);
				// Every numeric parameter is carried in one wide packed 30,9 field whatever its
				// declared size. The descriptor built above tells the server the real size.
				m_OwnerSession.FieldDefinitionByIdentifier(identifier, FieldType.Packed, 30, 9, "", "", "", "", "", ' ', "", "0", false);
				m_DecimalField[fieldNumber - 1] = m_Program.DecimalField(identifier);

				if(decimalPlaces > 0)
				{
					// The decimal point is looked up using the current thread culture, so the same
					// text can pass or fail this check depending on the culture. The same applies
					// to decimal.Parse below, which also uses that culture.
					var decimalPosition = value.IndexOf(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
					// When there is a separator, only the digits before it are checked against the
					// integer capacity (total digits minus decimal places), e.g. 5 for a 9,4
					// field. Without a separator the whole string is checked against the total
					// digit count.
					if((decimalPosition > -1 && decimalPosition > totalCharacters - decimalPlaces)
						|| (decimalPosition < 0 && value.Length > totalCharacters))
					{
						throw new InvalidDataLengthForServerFieldException(m_Strings,"value" + fieldNumber);
					}
				}else if (value.Length > totalCharacters)
				{
					throw new InvalidDataLengthForServerFieldException(m_Strings,"value"+fieldNumber);
				}

				// An empty value is sent as zero. A null value fails earlier, at value.IndexOf or
				// value.Length, before this point is reached.
				if (string.IsNullOrEmpty(value))
				{
					m_DecimalField[fieldNumber - 1].Value = 0;
				}
				else
				{
					m_DecimalField[fieldNumber - 1].Value = decimal.Parse(value);
				}

				m_ExchangeListOut.Add(subField);

				if (direction == IBMiParameterDirection.InputOnly)
				{
					m_ExchangeListOut.Add(m_DecimalField[fieldNumber - 1]);
				}
				else if (direction == IBMiParameterDirection.OutputOnly)
				{
					m_ExchangeListIn.Add(m_DecimalField[fieldNumber - 1]);
				}
				else
				{
					m_ExchangeListOut.Add(m_DecimalField[fieldNumber - 1]);
					m_ExchangeListIn.Add(m_DecimalField[fieldNumber - 1]);
				}
			}
		}

		/// <summary>
		/// Read value that was read by an i5,iSeries,AS/400 program
		/// </summary>
		/// <param name="number">The field number of the returned value.</param>
		/// <returns>
		/// The value returned by an i5,iSeries,AS/400 program
		/// </returns>
		public string GetFieldValue(short number, IBMi3GLCallTypes type)
		{
			if (type == IBMi3GLCallTypes.Alpha)
			{
				return m_StringField[number - 1].Value;
			}
		    
			// Packed_15_5 is returned with its five decimals. Every other numeric type is
			// formatted with the decimal places encoded in the last digit of its type value.
			if( type == IBMi3GLCallTypes.Packed_15_5)
			{
				var currentValue = m_DecimalField[number - 1].Value; 
                return currentValue.ToString("F5");
			}
				
			return m_DecimalField[number - 1].Value.ToString("F" + ((int) type % 10));
		}

		/// <summary>
		/// Call the i5,iSeries,AS/400 program by passing the program name.
		/// </summary>
		/// <param name="programName">The name of the i5,iSeries,AS/400 programme
		///  that is to be invoked. The program name is a two character identifier
		///  followed by the  library name followed by the program name example R1MYLIB/PGM0020</param>
		/// <returns>If the call was successful then the return value is 0, otherwise 4 if there
		/// were errors.</returns>
		public string Call(string programName)
		{
			string identifier;
			
			identifier = "LOPNPGM";
			// Call appends its control fields after all the AddField parameters, so AddField must
			// be called for every parameter before Call. Calling Call twice would append these
			// control fields a second time.
			m_OwnerSession.FieldDefinitionByIdentifier(identifier, FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
		    StringField field3 = m_Program.StringField(identifier);
		    field3.Value = programName;
			m_ExchangeListOut.Add(field3);//PROGRAM NAME

			identifier = "LOPNPTOT";
			m_OwnerSession.FieldDefinitionByIdentifier(identifier, FieldType.Packed, 7, 0, "", "", "", "", "", ' ', "", "0", false);
		    IntegerField field4 = m_Program.IntegerField(identifier);
		    field4.Value = m_TotalFields;
			m_ExchangeListOut.Add(field4);//No. OF PARAMETER
			
			identifier = "LOPNRETC";
			m_OwnerSession.FieldDefinitionByIdentifier(identifier, FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
		    StringField field5 = m_Program.StringField(identifier);
		    // The two-character return code from the called program is placed last in the receive
		    // list, after the output parameters. It is what Call returns, and it is separate from
		    // the function-level ReturnCode.
		    m_ExchangeListIn.Add(field5);
			// Pass all parameter fields and 
			m_Program.PassFields(m_ExchangeListOut.ToArray());
			// receive  parameter field(s) 
			m_Program.ReceiveFields(m_ExchangeListIn.ToArray());
			// Call the program
			m_Program.Call(false);
			m_ReturnCode = m_Program.ReturnCode;
			m_Messages = m_Program.Messages;
			// This value can differ from m_ReturnCode: one comes from the called program, the
			// other from the LOSY015 function call.
			return field5.Value;
		}
	}
}// end of namespace LorvaVel
