/*
 * Converts field values and raw byte runs between the client's form and the wire form of a server
 * connection, and picks per ConnectionType whether bytes are translated through tables or copied
 * as they are. Single-byte text goes through two 256-entry tables. For double-byte languages,
 * LoadDBCSTranslationTables adds two-level lead/trail tables and AddToUnicodeMappings adds
 * character remapping dictionaries, both filled from embedded resources. These must be loaded
 * before the DBCS converters and GetEbcdicDbcsLength run, because those index the tables directly.
 * ConvertVectorToServer and ConvertVectorToClient move whole fields, including the 8-byte
 * state-and-length header of RDMLX fields, and rely on GetFieldValue and SetFieldValue to build
 * and read packed, zoned, text and binary payloads. The numeric helpers write BitConverter bytes
 * or an 11-byte sign-and-digits integer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

namespace LorvaVel {
/// <summary>
/// The class supporting Data Conversion
/// </summary>
	internal class XComDataConversion : XComSessionConfig
	{
        private Logger m_Log;
		private MultilingualString m_Strings;
        private byte[] m_CtoSTranslationTable;   // client to server, no DBCS support
        private byte[] m_StoCTranslationTable;   // server to client, no DBCS support
        /// <summary>
        /// Indexed as [lead byte][trail byte] and gives a two-byte server pair. A non-null
        /// first-level row is also how the converters decide that a client byte starts a
        /// double-byte character, so a row exists only for high bytes that appear in the loaded
        /// resource.
        /// </summary>
        private byte[][][] m_CtoSTransTableDBCS; // client to server, DBCS support
        /// <summary>
        /// Same two-level shape as the client table, keyed by the server pair and giving the client
        /// pair. Rows stay null for server bytes that never start a pair, and lookups then fall
        /// back to the 0x77 0x77 substitute.
        /// </summary>
        private byte[][][] m_StoCTransTableDBCS; // server to client, DBCS support
        // unicode support
        private Dictionary<UInt32, UInt32> m_CtoSUnicodeMappings;
        /// <summary>
        /// Both dictionaries stay null until AddToUnicodeMappings runs for a DBCS language. While
        /// they are null, the Map methods return their input unchanged.
        /// </summary>
        private Dictionary<UInt32, UInt32> m_StoCUnicodeMappings;
        /// <summary>
        /// Holds only the low byte of the character passed to the constructor. XConvertDataDefault
        /// compares each source byte against these three before it consults the translation table.
        /// </summary>
        private sbyte m_DollarSign;
        private sbyte m_HashSign;
        private sbyte m_AtSign;
        /// <summary>
        /// Gates both the loading of the DBCS tables and Unicode mappings and the choice of the
        /// DBCS conversion paths; a field must also be DBCS-capable for those paths to run.
        /// </summary>
        private bool m_LanguageIsDBCS;
        private int m_ServerVersion;

		// -----------------
		// public methods
		// -----------------
		public XComDataConversion(Logger log, MultilingualString strings,
								  [MarshalAs(UnmanagedType.U2)] char dollarSign,
								  [MarshalAs(UnmanagedType.U2)] char hashSign,
								  [MarshalAs(UnmanagedType.U2)] char atSign,
								  [MarshalAs(UnmanagedType.U1)] bool languageIsDBCS,
                                  System.Text.Encoding encoding)
            : base(encoding)
		{
            m_Log = log;
			m_Strings = strings;
			// Both single-byte tables start as all zeros, so every byte translates to 0 until
			// LoadDefaultTranslationTables or the setters supply real contents.
			m_CtoSTranslationTable = new byte[256];
			m_StoCTranslationTable = new byte[256];
			// The DBCS tables and Unicode mappings stay null here and are created only by the
			// loaders for DBCS languages.
			m_CtoSTransTableDBCS = null;
			m_StoCTransTableDBCS = null;
			m_CtoSUnicodeMappings = null;
			m_StoCUnicodeMappings = null;
			// The char-to-sbyte cast keeps the low 8 bits, so a character above 0xFF is compared
			// by its low byte alone.
			m_DollarSign = (sbyte)dollarSign;
			m_HashSign = (sbyte)hashSign;
			m_AtSign = (sbyte)atSign;
			m_LanguageIsDBCS = languageIsDBCS;
            m_ServerVersion = 0;
		}

        // ------------------------
        // accessor properties
        // ------------------------
        public byte[] CtoSTranslationTable
        {
            set
            {
                // The check is on the table currently held, not on the incoming value. A null
                // value is therefore stored, and every later assignment is then ignored.
                if (m_CtoSTranslationTable != null)
                    m_CtoSTranslationTable = value;
            }
        }

        public byte[] StoCTranslationTable
        {
            set
            {
                if (m_StoCTranslationTable != null)
                    m_StoCTranslationTable = value;
            }
        }

        public bool LanguageIsDBCS
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_LanguageIsDBCS;
            }
        }

        public int ServerVersion
        {
            get
            {
                return m_ServerVersion;
            }

            set
            {
                m_ServerVersion = value;
            }
        }
		// -------------
		// public methods
		// -------------
		public int XConvertDataDefault(int length,
									   char[] data,
									   [MarshalAs(UnmanagedType.U2)] char conversionType,
									   ConnectionType connectionType,
									   byte[] buffer,
									   int bufferPostion)
		{
            object[] logParms = new object[0];
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::XConvertDataDefault", "Started", logParms);
			if(data == null) {
				throw new XComNullPointerPassedException(m_Strings,
														   "LorvaVel::XComDataConversion::XConvertDataDefault");
			}

			// Only the three server connection types translate. Every other connection copies the
			// low byte of each char unchanged.
			switch(connectionType) {
				case ConnectionType.ClientToOS400:
				case ConnectionType.ClientToVL400:
				case ConnectionType.ClientToLinux:
				int i;
				if(length > 0) {
					// Only conversion type 'S' writes anything on server connections. Any other
					// type leaves the buffer untouched and returns bufferPostion as it was passed
					// in.
					if(conversionType == 'S') {
						int actualLength = data.GetLength(0);
						i = 0;
						if(i < length) {
							do {
								sbyte ch;
								if(i < actualLength) {
									// The cast to sbyte keeps only the low byte of the char.
									// Characters from 0x80 to 0xFF become negative, so the
									// table is indexed through (byte) to stay within its 256
									// entries.
									ch = (sbyte)data[i];
								}
								else {
									// Positions past the end of data are padded with 32. The pad
									// goes through the same sign checks and table lookup as real
									// characters.
									ch = 32;
								}

								// The three configured sign characters are replaced by fixed bytes
								// instead of going through the table. The checks run in order, so
								// if two configured signs are equal, the earlier branch wins.
								if(ch == m_DollarSign) {
									buffer[bufferPostion] = 0x5b;
								}
								else if(ch == m_HashSign) {
									buffer[bufferPostion] = 0x7b;
								}
								else if(ch == m_AtSign) {
									buffer[bufferPostion] = 0x7c;
								}
								else { 
									buffer[bufferPostion] = m_CtoSTranslationTable[(byte)ch];
								}

								bufferPostion++;
								i++;
							} while(i < length);
						}
					}
				}
				break;

				default:
				// Copies the low byte of each char without translation and pads any shortfall up
				// to length with 0x00.
				int j = data.GetLength(0);
				i = 0;
				if(i < length) {
					do {
						if(i < j) {
							buffer[bufferPostion] = (byte)data[i];
						}
						else {
							buffer[bufferPostion] = 0x00;
						}

						bufferPostion++;
						i++;
					} while(i < length);
				}
				break;
			}
			object[] logArray2 = new object[0];
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::XConvertDataDefault", "Ended", logArray2);
			// Returns the position just after the last byte written, not a count: starting at 10
			// with length 5 gives 15.
			return bufferPostion;
		}

		public int XConvertDataToServer(int length,
										byte[] data,
										ConnectionType connectionType,
										[MarshalAs(UnmanagedType.U1)] bool dbcsCapable,
										sbyte padChar,
										[MarshalAs(UnmanagedType.U1)] bool nullTerminated,
										byte[] buffer,
										int bufferPosition)
		{
            object[] logParms = new object[0];
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::XConvertDataToServer", "Started", logParms);
			// Positions from actualLength up to length are filled with padChar rather than read
			// from data.
			int actualLength = data.GetLength(0);

			switch(connectionType) {
				case ConnectionType.ClientToOS400:
				case ConnectionType.ClientToVL400:
                case ConnectionType.ClientToLinux:
					int result = 0;

					if(data == null) {
						throw new XComNullPointerPassedException(m_Strings,
															   "LorvaVel::XComDataConversion::XConvertDataToServer");
					}

					if((length > 0) && (data.GetLength(0) > 0)) {
						// The DBCS converter is used only when the session language is DBCS and
						// the caller marks the value as DBCS-capable. It ignores padChar and
						// nullTerminated and pads on its own.
						if((m_LanguageIsDBCS == true) && (dbcsCapable == true)) {
							result = this.ConvertDBCSDataToServer(length,
															data,
															connectionType,
															buffer,
															bufferPosition);
						}
						else {
							int i = 0;
							if(i < length) {
								do {
									if(i < actualLength) {
										// Each client byte indexes the 256-entry client-to-server
										// table directly.
										buffer[bufferPosition] = m_CtoSTranslationTable[data[i]];
									}
									else {
										// The pad character is translated through the same table,
										// so a space pad arrives as the server's byte for that
										// character.
										buffer[bufferPosition] = m_CtoSTranslationTable[padChar];
									}

									bufferPosition++;
									i++;
								} while(i < length);
							}

							// The terminator overwrites the last byte inside the requested length
							// rather than adding one. With length 8, 7 data bytes are followed by
							// 0x00.
							if(nullTerminated == true) {
								buffer[bufferPosition-1] = 0x00;
							}
						}
						object[] logArray2 = new object[0];
						m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::XConvertDataToServer", "Ended", logArray2);
						return result;
					}
					else {
						return 0;
					}   

				default:
					// Connections other than the three server types copy bytes unchanged and pad
					// with the raw padChar byte.
					int j = 0;
					if(j < length) {
						do {
							if(j < actualLength) {
								buffer[bufferPosition] = data[j];
							}
							else {
								buffer[bufferPosition] = (byte)padChar;
							}

							bufferPosition++;
							j++;
						} while(j < length);
					}

					if(nullTerminated == true) {
						buffer[bufferPosition-1] = 0x00;
					}
					// Returns length, the number of bytes written, whether or not they came from
					// data or padding.
					return length;
			}
		}

		public int XConvertDataToServer(int length,
										char[] data,							
										ConnectionType connectionType,
										[MarshalAs(UnmanagedType.U1)] bool dbcsCapable,
										sbyte padChar,
										[MarshalAs(UnmanagedType.U1)] bool nullTerminated,
										byte[] buffer,
										int bufferPosition)
		{
			// The mapped text is written back into data before the array is encoded.
			MapUnicodeCharactersToServer(data);

            // The char array passed in has already been rewritten by the mapping above, so the
            // caller sees the mapped text. The encoded byte count can exceed the char count for
            // multi-byte encodings, and length then limits encoded bytes, not characters.
            byte[] bytes = this.m_Encoding.GetBytes(data);

			int result = XConvertDataToServer(length,
									bytes,							
									connectionType,
									dbcsCapable,
									padChar,
									nullTerminated,
									buffer,
									bufferPosition);

			return result;
		}

	    public int XConvertDataToClient(int length,
									    byte[] data,
									    int dataPosition,
									    ConnectionType connectionType,
									    [MarshalAs(UnmanagedType.U1)] bool dbcsCapable,
									    byte[] buffer,
									    int bufferPosition)
	    {
            object[] logArray = new object[0];
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::XConvertDataToClient", "Started", logArray);
		    switch(connectionType) {
			    case ConnectionType.ClientToOS400:
			    case ConnectionType.ClientToVL400:
                case ConnectionType.ClientToLinux:
				    int result;

				    if(buffer == null) {
					    throw new XComNullPointerPassedException(m_Strings,
														       "LorvaVel::XComDataConversion::XConvertDataToClient");
				    }

				    // The DBCS path pads the whole rest of buffer, up to its end, with 0x20 and
				    // returns that span, not length.
				    if((m_LanguageIsDBCS == true) && (dbcsCapable == true)) {
					    result = this.ConvertDBCSDataToClient(length,
														    data,
														    dataPosition,
														    connectionType,
														    buffer,
														    bufferPosition);
				    }
				    else {	
					    int i = 0;
					    if(i < length) {
						    do {
							    // Offsets are computed relative to the start positions and are not
							    // advanced. The method returns length, which is also the number of
							    // bytes translated.
							    buffer[i+bufferPosition] = m_StoCTranslationTable[data[i+dataPosition]];
							    i++;
						    } while(i < length);
					    }
					    result = length;
				    }
				    object[] logParms = new object[0];
				    m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::XConvertDataToClient", "Ended", logParms);
				    return result;

			    default:
				    int j = 0;
				    if(j < length) {
					    do {
						    // Other connections copy the bytes unchanged from dataPosition onward.
						    buffer[bufferPosition] = data[j+dataPosition];
						    bufferPosition++;
						    j++;
					    } while(j < length);
				    }
				    return length;
		    }
	    }
	
	    public void LoadDefaultTranslationTables(ConnectionType connectionType)
	    {  
		    object[] logParms = new object[0];
		    // create default SBCS translation tables
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::LoadDefaultTranslationTables", "Started", logParms);
		    // OS400 and VL400 receive tables from XComTranslationTables. Linux and every other
		    // connection get identity tables, so 0x41 maps to 0x41 in both directions.
		    switch(connectionType) {
			    case ConnectionType.ClientToOS400:
			    case ConnectionType.ClientToVL400:
				    // The tables are filled in place, so arrays installed through the setters are
				    // the ones written; the identity loop needs each array to hold at least 256
				    // entries.
				    XComTranslationTables.InitialiseISeriesTranslationTables(m_CtoSTranslationTable,
																		     m_StoCTranslationTable);	
				    break;
			    default:
				    int i = 0;
				    do {
					    byte si = (byte)i;
					    m_CtoSTranslationTable[i] = si;
					    m_StoCTranslationTable[i] = si;
					    i++;
				    } while(i < 256);
				    break;
		    }
            logParms = new object[0];
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::LoadDefaultTranslationTables", "Ended", logParms);
	    }

	    public void LoadDBCSTranslationTables(ConnectionType connectionType, string language)
	    {
		    string filename;
		    switch(connectionType) {
			    case ConnectionType.ClientToOS400:
			    case ConnectionType.ClientToVL400:
                case ConnectionType.ClientToLinux:
				    // For a non-DBCS language the call does nothing and both DBCS tables stay as
				    // they were.
				    if(! m_LanguageIsDBCS) {
					    return;
				    }
				    object[] logParms2 = new object[0];
				    m_Log.Log(LogLevel.Debug,
						          "LorvaVel::XComDataConversion::LoadDBCSTranslationTables",
						          "Started",
						          logParms2);
				    new XComTranslationTables();
				    // Each supported language code selects one embedded resource. Any other code
				    // throws before the existing tables are touched.
				    if(language == "JPN") {
					    filename = "x_ctjpn.dat.compressed";
				    }
				    else if(language == "KOR") {
					    filename = "x_ctkor.dat.compressed";
				    }
				    else if(language == "TCHI") {
					    filename = "x_cttchi.dat.compressed";
				    }
				    else if(language == "SCHI") {
					    filename = "x_ctschi.dat.compressed";
				    }
				    else {
					    throw new XComNoDBCSTranslationTableException(m_Strings, language);
				    }

				    // Each load starts from fresh tables with every row null, so entries from an
				    // earlier load do not survive.
				    m_CtoSTransTableDBCS = new byte[256][][];
				    m_StoCTransTableDBCS = new byte[256][][];
				    int i = 0;
				    do {
					    m_CtoSTransTableDBCS[i] = null;
					    m_StoCTransTableDBCS[i] = null;
					    i++;
				    } while(i < 256);
				    
                    BinaryReader reader = null;
                    /* Each entry holds the server character (high byte, low byte) followed by
                     * the client character (high byte, low byte).
                     */
                    try
                    {
                        // A missing resource yields a null stream, the BinaryReader constructor
                        // then throws ArgumentNullException, and the general catch below turns
                        // that into XComFatalException.
                        reader = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(filename));
                        // The loop ends only through EndOfStreamException. If the file ends
                        // partway through a 4-byte record, the bytes already read for that record
                        // are dropped.
                        while(true)
				        {
				            byte serverMSB = reader.ReadByte();
				            byte serverLSB = reader.ReadByte();
                            
					        byte clientMSB = reader.ReadByte();
					        byte clientLSB = reader.ReadByte();

					        // Creating the row for clientMSB is what marks that byte as a lead
					        // byte in GetEbcdicDbcsLength and ConvertDBCSDataToServer.
					        int clientIndex = clientMSB;
					        if(m_CtoSTransTableDBCS[clientIndex] == null) {
						        m_CtoSTransTableDBCS[clientIndex] = new byte[256][];
					        } 
					        // A later record with the same client pair replaces the earlier one.
					        // The same rule holds in the server direction below.
					        m_CtoSTransTableDBCS[clientMSB][clientLSB] = new byte[2];
                            m_CtoSTransTableDBCS[clientMSB][clientLSB][0] = serverMSB;
                            m_CtoSTransTableDBCS[clientMSB][clientLSB][1] = serverLSB;

					        int serverIndex = serverMSB;
					        if(m_StoCTransTableDBCS[serverIndex] == null) {
						        m_StoCTransTableDBCS[serverIndex] = new byte[256][];
					        }
                            m_StoCTransTableDBCS[serverMSB][serverLSB] = new byte[2];
                            m_StoCTransTableDBCS[serverMSB][serverLSB][0] = clientMSB;
                            m_StoCTransTableDBCS[serverMSB][serverLSB][1] = clientLSB;
                        }
                    }
                    catch(EndOfStreamException)
                    {
                        // Normal; reached end of file
                    }
                    catch(Exception ex) 
                    {
                        // Any failure other than reaching the end of the stream, including a
                        // missing resource, is wrapped with the exception's message.
                        throw new XComFatalException(string.Format(m_Strings.MString(31), ex.Message));
                    }
                    finally
                    {
                        if(reader != null)
                            reader.Close();
                    }
				    object[] logParms = new object[0];
				    m_Log.Log(LogLevel.Debug,
							      "LorvaVel::XComDataConversion::LoadDBCSTranslationTables",
							      "Ended",
							      logParms);
				    break;
			    default:
				    break;
		    }
	    }

	    public void AddToUnicodeMappings(ConnectionType connectionType, string mappingsFile)
	    {
		    switch(connectionType) {
			    case ConnectionType.ClientToOS400:
			    case ConnectionType.ClientToVL400:
                case ConnectionType.ClientToLinux:
				    if(! m_LanguageIsDBCS) {
					    return;
				    }
				    object[] logParms2 = new object[0];
				    m_Log.Log(LogLevel.Debug,
						          "LorvaVel::XComDataConversion::AddToUnicodeMappings",
						          "Started",
						          logParms2);
				    // Each call replaces both dictionaries, so only the entries from the most
				    // recent mappings file remain.
				    m_CtoSUnicodeMappings = new Dictionary<UInt32, UInt32>();
				    m_StoCUnicodeMappings = new Dictionary<UInt32, UInt32>();

                    BinaryReader reader = null;
                    /* Each value is preceded by its byte count and is read high order byte first
                     * into a 32 bit value.
                     */
                    try
                    {
                        reader = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(mappingsFile));          
                        while(true)
				        {
                            UInt32 clientValue = 0;
                            UInt32 serverValue = 0;

                            // Each record holds a count byte, that many value bytes high order
                            // first, then the same for the server value, then one marker byte.
                            byte nChars = reader.ReadByte();
                            for(int j = 0; j < nChars; ++j)
                            {
                                // Byte j lands at bit (nChars - j) * 8 - 8. With count 2 and bytes
                                // 0x12 0x34, the shifts are 8 and 0, which gives 0x1234.
                                clientValue |= (UInt32)((UInt16)reader.ReadByte()) << ((nChars - j) * 8 - 8);
                            }

                            nChars = reader.ReadByte();
                            for(int j = 0; j < nChars; ++j)
                            {
                                serverValue |= (UInt32)((UInt16)reader.ReadByte()) << ((nChars - j) * 8 - 8);
                            }

    					    // The marker byte is read so the next record starts in the right
    					    // place. Its value does not affect the mappings.
    					    sbyte markerSby = (sbyte)reader.ReadByte();

					        // Dictionary.Add throws on a repeated key in either direction, and the
					        // general catch turns that into XComFatalException for the whole load.
					        m_CtoSUnicodeMappings.Add(clientValue, serverValue);
					        m_StoCUnicodeMappings.Add(serverValue, clientValue);
                        }
                    }
                    catch(EndOfStreamException)
                    {
                        // Normal; reached end of file
                    }
                    catch(Exception ex) 
                    {
                        throw new XComFatalException(string.Format(m_Strings.MString(31), ex.Message));
                    }
                    finally
                    {
                        if(reader != null)
                            reader.Close();
                    }
				    object[] logParms = new object[0];
				    m_Log.Log(LogLevel.Debug,
							      "LorvaVel::XComDataConversion::AddToUnicodeMappings",
							      "Ended",
							      logParms);
				    break;
			    default:
				    break;
		    }
	    }
	
	    public int GetEbcdicDbcsLength(byte[] data)
	    {
            // Predicts the output length of ConvertDBCSDataToServer for the same bytes. A single
            // byte counts 1, a pair counts 2, entering a run of pairs adds 1 and leaving one adds
            // 1. Example with bytes A, L1, T1, L2, T2, B (L a lead byte): A gives 1, the first
            // pair gives 1+2, the second pair 2, and B gives 1+1, for 8 in total. The lead-byte
            // test needs m_CtoSTransTableDBCS to have been loaded.
            int targetLength = 0;
		    bool leadByte = true;
		    bool shiftOut = false;
		    int host = data.GetLength(0);
		    int sourceLength = host - 1;
		    // Trailing spaces (32) are not counted. The scan stops at index 0, so an all-space
		    // array still counts its first byte, and an empty array returns 0.
		    if(sourceLength > 0) {
			    do {
				    if(data[sourceLength] != 32) {
					    break;
				    }
				    sourceLength--;
			    } while(sourceLength > 0);
		    }
		    sourceLength++;
		    int i = 0;
		    if(i < sourceLength) {
			    do {
				    if(leadByte == true) {
					    // A byte starts a pair when its row exists in the client DBCS table. The
					    // next byte is then counted as that pair's trail byte.
					    if(m_CtoSTransTableDBCS[data[i]] != null) {
						    leadByte = false;
					    }
					    else {
						    if(shiftOut == true) {
							    targetLength++;
							    shiftOut = false;
						    }
						    targetLength++;
					    }
				    }
				    else {
					    // The first pair after single bytes adds one byte for the shift-out, and
					    // later pairs in the same run do not add one.
					    if(shiftOut != true) {
						    targetLength++;
						    shiftOut = true;
					    }
					    targetLength = targetLength + 2;
					    leadByte = true;
				    }
				    i++;
			    } while(i < sourceLength);
			    // A run of pairs that reaches the end still needs its closing shift byte.
			    if(shiftOut == true) {
				    targetLength++;
			    }
		    }

		    return targetLength;
	    }

	    public void ConvertNumeric(long value,
							       [MarshalAs(UnmanagedType.U2)] char conversionType,
							       byte[] buffer,
							       int bufferPosition)
	    {
            object[] logParms = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::ConvertNumeric",
							    "Started",
							    logParms);
		    // BitConverter writes the value in the machine's byte order, and exactly 8 bytes are
		    // copied into buffer. ConstrainedCopy throws if fewer than 8 positions are left.
		    Array.ConstrainedCopy(BitConverter.GetBytes(value), 0, buffer, bufferPosition, 8);
            object[] logParms2 = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::ConvertNumeric",
							    "Ended",
							    logParms2);
	    }
	
	    public void ConvertNumeric(uint value,
							       [MarshalAs(UnmanagedType.U2)] char conversionType,
							       byte[] buffer,
							       int bufferPosition)
	    {
            object[] logParms = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::ConvertNumeric",
							    "Started",
							    logParms);
		    Array.ConstrainedCopy(BitConverter.GetBytes(value), 0, buffer, bufferPosition, 4);
            object[] logParms2 = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::ConvertNumeric",
							    "Ended",
							    logParms2);
	    }
	
	    /// <summary>
	    /// Returns the value unchanged. Unlike the other overloads, it logs only the start.
	    /// </summary>
	    public int ConvertNumeric(int value, [MarshalAs(UnmanagedType.U2)] char conversionType)
	    {
            object[] logParms = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::ConvertNumeric",
							    "Started",
							    logParms);
		    return (value);
	    }

	    public void ConvertNumeric(int value,
							       [MarshalAs(UnmanagedType.U2)] char conversionType,
							       byte[] buffer,
							       int bufferPosition)
	    {
            object[] logParms = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::ConvertNumeric",
							    "Started",
							    logParms);
		    Array.ConstrainedCopy(BitConverter.GetBytes(value), 0, buffer, bufferPosition, 4);
            object[] logParms2 = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::ConvertNumeric",
							    "Ended",
							    logParms2);
	    }
	
	    public void ConvertNumeric(short value,
							       [MarshalAs(UnmanagedType.U2)] char conversionType,
							       byte[] buffer,
							       int bufferPosition)
	    {
            object[] logParms = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::ConvertNumeric",
							    "Started",
							    logParms);
		    Array.ConstrainedCopy(BitConverter.GetBytes(value), 0, buffer, bufferPosition, 2);
            object[] logParms2 = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::ConvertNumeric",
							    "Ended",
							    logParms2);
	    }

	    /// <summary>
	    /// Writes one sign byte followed by 10 digit bytes. Example: -42 writes 0x60, then eight
	    /// 0xF0 (the padding spaces) and 0xF4 0xF2.
	    /// </summary>
	    public int SetComInteger(int value, byte[] buffer, int bufferPosition)
	    {
            object[] logParms = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::SetComInteger",
							    "Started",
							    logParms);

		    int usableInt = value;
		    if(usableInt < 0) {
			    buffer[bufferPosition] = 0x60;
			    bufferPosition++;
			    usableInt = -usableInt;
		    }
		    else {
			    buffer[bufferPosition] = 0x4e;
			    bufferPosition++;
		    }
		    // Right-aligned in a width of 10 with leading spaces. ORing a space (0x20) with 0xf0
		    // gives 0xF0, the same byte as the digit 0.
		    char[] charValue = String.Format("{0,10:G}", usableInt).ToCharArray();

		    int i = 0;
		    do {
			    buffer[bufferPosition] = (byte) (charValue[i] | 0xf0);
			    bufferPosition++;
			    i++;
		    } while(i < 10);

		    object[] logParms2 = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::SetComInteger",
							    "Ended",
							    logParms2);
            // The field is always 11 bytes, which is what callers advance by.
            return (11);
	    }

	    public int GetComInteger(byte[] buffer, int bufferPosition, ref int value)
	    {
        
            object[] logParms = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::GetComInteger",
							    "Started",
							    logParms);

		    bool negative = false;
		    char[] charValue = new char[10];

		    // Either 0x2d or 0x60 in the first byte marks a negative value, and any other byte is
		    // read as positive.
		    byte serverFirstByte = buffer[bufferPosition];

		    if((serverFirstByte == 0x2d) || (serverFirstByte == 0x60)) {
			    negative = true;
		    }
		    bufferPosition++;

		    int i = 0;
		    do {
			    // Masking with 0x3f turns the high-zoned digit bytes back into ASCII digits: 0xF4
			    // becomes 0x34, which is '4'.
			    charValue[i] = (char) (buffer[bufferPosition] & 0x3f);
			    bufferPosition++;
				i++;
		    } while(i < 10);

		    // The 10 recovered characters are parsed as a whole, so 0xF0 padding reads as leading
		    // zeros.
		    int realValue = Int32.Parse(new String(charValue));
		    value = realValue;
		    if(negative == true) {
			    value = -realValue;
		    }

            object[] logParms2 = new object[0];
            m_Log.Log(LogLevel.Debug,
							    "LorvaVel::XComDataConversion::GetComInteger",
							    "Ended",
							    logParms2);
		    return (11);
	    }

	    public int ConvertVectorToServer(XComField field,
									     XComFieldValue data, 
									     int length,
									     ConnectionType connectionType,
									     byte[] buffer,
									     int bufferPosition)
	    {
            object[] logParms2 = new object[0];
                     
            m_Log.Log(LogLevel.Debug, 
                "LorvaVel::XComDataConversion::ConvertVectorToServer", "Started", logParms2);
                
       
            // A negative return is the size the field needs when the remaining space, length, is
            // too small; callers test the sign.
            int fieldLength = field.ByteLength;
            int actualLength = length;
            int newBufferPosition = 0; // only used when rdmlx
            int rdmlXFieldLength = 0;
            XComFieldType type = field.Type;
            // Non-RDMLX fields always occupy their full ByteLength. For a 10-byte field with only
            // 6 bytes left, the method returns -10 and writes nothing.
            if(! field.IsRdmlX) {
		        if(fieldLength <= length) {
			        actualLength = fieldLength;
		        }
		        else {
                    logParms2 = new object[] 
                    { field.Name, length, fieldLength };
                
                    m_Log.Log(LogLevel.Debug, 
                        "LorvaVel::XComDataConversion::ConvertVectorToServer", 
                        "Ended - 1 - Name={0} BufLen={1} ReqLen={2}", 
                        logParms2);                
			        return -(fieldLength);
		        }
	        }

            //----------------------------------------------------------------
            // start of RDMLX block
            //
            // each value sent to the server consists of the state (4 bytes),
            // the length of the whole block (value length + 8, 4 bytes) and the value.
            // A null value is sent with a value length of 0.
            //----------------------------------------------------------------

        
            if(field.IsRdmlX) {
                // The payload length drives the header. A SQL null sends 0, Boolean always sends 4
                // bytes, and other types ask the field how long the value is.
                if (data.SqlNull == true)
                {
                    fieldLength = 0; // indicating nulls for the server
                }
	            else if(type == XComFieldType.Boolean) 
                {
                    fieldLength = sizeof(int);
		        }
                else
                {
			        fieldLength = field.GetDataLength(data.Value);
		        }					
                // The state goes first as 4 bytes in BitConverter's byte order, which
                // ConvertVectorToClient reads back the same way.
                for(int i = 0;i < BitConverter.GetBytes(data.State).Length;i++) {
                    buffer[bufferPosition] = BitConverter.GetBytes(data.State)[i]; // copy version info
                    bufferPosition++;
                }
                // Remembers where the block length sits so that the NChar and EBCDIC DBCS paths
                // can come back and rewrite it.
                newBufferPosition = bufferPosition; // position of the block length

                // The block length counts the 8 header bytes as well: a 20-byte value gives 28.
                rdmlXFieldLength = fieldLength + 8;// include RDMLX header in total length

                //
                // in the RDMLX block length, do not report over FCMAXLNAM because server can't cope with more data.
                //
                if(rdmlXFieldLength <= length) {
                    //
                    // field's total length as seen by server is rdmlXFieldLength
                    //
                    actualLength = rdmlXFieldLength;
                    for(int i = 0;i < BitConverter.GetBytes((UInt32)(rdmlXFieldLength)).Length;i++) {
                        buffer[bufferPosition] = BitConverter.GetBytes((UInt32)(rdmlXFieldLength))[i];
                        bufferPosition++;
                    }
                }
                else {  
                    logParms2 = new object[] 
                    { field.Name, actualLength, rdmlXFieldLength };
                
                    m_Log.Log(LogLevel.Debug, 
                        "LorvaVel::XComDataConversion::ConvertVectorToServer", 
                        "Ended - 3 - Name={0} BufLen={1} ReqLen={2}", 
                        logParms2);                
			        // The 4 state bytes have already been written when this negative size is
			        // returned.
			        return -(rdmlXFieldLength);
                }       
                // any wire transfer overflow exception is thrown by caller containing the FCMAXLNAM field and incomplete value
                
	        }

            // end of RDMLX block
        
		    if(fieldLength != 0 || !field.IsRdmlX) {

			    // Boolean is sent as a 4-byte integer from Convert.ToInt32, so true becomes 1.
			    if (type == XComFieldType.Boolean) {
				    short i = (short)BitConverter.GetBytes(Convert.ToInt32(data.Value)).Length;
				    short j = 0;
				    if(j < i) {
					    do {
						    buffer[bufferPosition] = BitConverter.GetBytes(Convert.ToInt32(data.Value))[j];
						    bufferPosition++;
						    j++;
					    } while(j < i);
				    }
			    }
                else if (type == XComFieldType.Integer) {
                    // The byte length picks the width. Lengths other than 1, 2, 4 and 8 write no
                    // payload, yet actualLength is still returned.
                    switch (fieldLength) {
                        case 1:
                            if (field.IsUnsigned == true) {
						        // Unsigned one-byte values go through UInt16 before the byte cast,
						        // so a value above 255 keeps only its low 8 bits.
						        byte u = (byte)Convert.ToUInt16(data.Value);
						        buffer[bufferPosition] = u;
					        }
                            else {
						        sbyte s = (sbyte)Convert.ToInt16(data.Value);
						        buffer[bufferPosition] = (byte)s;
					        }
                            break; 
                        case 2:
					        short short2Convert = (short)BitConverter.GetBytes(Convert.ToInt16(data.Value)).Length;
					        short i2 = 0;
					        if(i2 < short2Convert) {
						        do {
							        buffer[bufferPosition] = BitConverter.GetBytes(Convert.ToInt16(data.Value))[i2];
							        bufferPosition++;
							        i2++;
						        } while(i2 < short2Convert);
					        }
					        break;
                        case 4:
					        short short4Convert = (short)BitConverter.GetBytes(Convert.ToInt32(data.Value)).Length;
					        short i4 = 0;
					        if(i4 < short4Convert) {
						        do {
							        buffer[bufferPosition] = BitConverter.GetBytes(Convert.ToInt32(data.Value))[i4];
							        bufferPosition++;
							        i4++;
						        } while(i4 < short4Convert);
					        }
					        break;
                        case 8:
					        short short8Convert = (short)BitConverter.GetBytes(Convert.ToInt64(data.Value)).Length;
					        short i8 = 0;
					        if(i8 < short8Convert) {
						        do {
							        buffer[bufferPosition] = BitConverter.GetBytes(Convert.ToInt64(data.Value))[i8];
							        bufferPosition++;
							        i8++;
						        } while(i8 < short8Convert);
					        }
					        break;
				        default:
					        break;
			        }
		        }
                else if (type == XComFieldType.Float)
                {
		            // Only 4-byte and 8-byte floats write bytes. Any other size leaves the payload
		            // unwritten.
		            if (fieldLength == sizeof(float))
                    {
					    short float4Convert = (short)BitConverter.GetBytes(Convert.ToSingle(data.Value)).Length;
					    short fls4 = 0;
					    if(fls4 < float4Convert) {
						    do {
							    buffer[bufferPosition] = BitConverter.GetBytes(Convert.ToSingle(data.Value))[fls4];
							    bufferPosition++;
							    fls4++;
						    } while(fls4 < float4Convert);
					    }
				    }
                    else if (fieldLength == sizeof(double))
                    {
					    short double8Convert = (short)BitConverter.GetBytes(Convert.ToDouble(data.Value)).Length;
					    short fld8 = 0;
					    if(fld8 < double8Convert) {
						    do {
							    buffer[bufferPosition] = BitConverter.GetBytes(Convert.ToDouble(data.Value))[fld8];
							    bufferPosition++;
							    fld8++;
						    } while(fld8 < double8Convert);
					    }
				    }
			    }
                else if (type == XComFieldType.AlphaLower) {
				    // This type cannot be sent on a Windows connection and throws there; the
				    // Double type below does the same.
				    if(connectionType == ConnectionType.ClientToWindows) {
					    throw new XComGenericFieldException(m_Strings);
				    }

				    short intIfmvLowerConvert = (short)BitConverter.GetBytes((int)data.Value).Length;
				    short fmvLowerIndex = 0;
				    if(fmvLowerIndex < intIfmvLowerConvert) {
					    do {
						    buffer[bufferPosition] = BitConverter.GetBytes((int)data.Value)[fmvLowerIndex];
						    bufferPosition++;
						    fmvLowerIndex++;
					    } while(fmvLowerIndex < intIfmvLowerConvert);
				    }
			    }
                else if (type == XComFieldType.Double) {
				    if(connectionType == ConnectionType.ClientToWindows) {
					    throw new XComGenericFieldException(m_Strings);
				    }

				    short intIfmvDoubleConvert = (short)BitConverter.GetBytes((double)data.Value).Length;
				    short i = 0;
				    if(i < intIfmvDoubleConvert) {
					    do {
						    buffer[bufferPosition] = BitConverter.GetBytes((double)data.Value)[i];
						    bufferPosition++;
						    i++;
					    } while(i < intIfmvDoubleConvert);
				    }
			    }
		        else if(type == XComFieldType.NChar || type == XComFieldType.NVarchar) {
				    // UTF-8
				    byte[] tempFieldValue = GetFieldValue(field, data.Value);
			        int fieldValueLength = tempFieldValue.GetLength(0);
			        int newBufferPos = bufferPosition;
				    // The position moves back to the block length slot so the corrected length
				    // replaces the one already written; newBufferPos keeps the payload start.
				    bufferPosition = newBufferPosition;
				    // Length of block may have been reduced - recalculate
			        rdmlXFieldLength = fieldValueLength + 8; // include RDMLX header in total length
			        if (rdmlXFieldLength > length) {
                        logParms2 = new object[]
						    { field.Name, actualLength, rdmlXFieldLength };
                        m_Log.Log(LogLevel.Debug, 
						    "LorvaVel::XComDataConversion::ConvertVectorToServer",
						    "Ended - 3 - Name={0} BufLen={1} ReqLen={2}",
						    logParms2); 	            
			            return -rdmlXFieldLength;
			        }
                    actualLength = rdmlXFieldLength;
                    for(int i = 0;i < BitConverter.GetBytes((UInt32)(rdmlXFieldLength)).Length;i++) {
                        buffer[bufferPosition] = BitConverter.GetBytes((UInt32)(rdmlXFieldLength))[i];
                        bufferPosition++;
                    }
			        // The UTF-8 bytes are copied at the payload start saved before the header was
			        // rewritten.
			        System.Array.ConstrainedCopy(tempFieldValue, 0, buffer, newBufferPos, fieldValueLength);
		        }
		        else if((connectionType != ConnectionType.ClientToOS400 &&
		                 connectionType != ConnectionType.ClientToVL400 &&
		                 connectionType != ConnectionType.ClientToLinux) ||
		                type == XComFieldType.Binary ||
					    type == XComFieldType.Varbinary) {
			        byte[] tempFieldValue = GetFieldValue(field, data.Value);
			        int i = 0;
			        if(i < fieldLength) {
				        do {
					        buffer[bufferPosition] = tempFieldValue[i];
					        bufferPosition++;
					        i++;
				        } while(i < fieldLength);
			        }
		        }
                else if (type == XComFieldType.Signed) {
					// set the zone bits
					byte[] target1 = GetFieldValue(field, data.Value);
					int i = 0;
					if(i < fieldLength) {
						do {
							// Each digit gets the 0xF0 zone. For the last digit of -5,
							// GetFieldValue gives 0x75, the OR gives 0xF5, and the step below
							// turns it into 0xD5.
							buffer[bufferPosition] = (byte)(target1[i] | 0xf0);
							bufferPosition++;
							i++;
						} while(i < fieldLength);
					}

					// A last source byte above 0x39 still carries the 0x40 negative marker from
					// GetFieldValue. Clearing bit 0x20 changes the zone from F to D.
					if(target1[fieldLength-1] > 0x39) {
						buffer[bufferPosition-1] = (byte)(buffer[bufferPosition-1] & 0xdf);
					}
			    }
			    else if(type == XComFieldType.Packed) {
				    byte[] target0 = GetFieldValue(field, data.Value);
				    int i = 0;
				    if(i < fieldLength) {
					    do {
						    // The packed bytes from GetFieldValue are copied as they are, and only
						    // the sign nibble is adjusted afterwards.
						    buffer[bufferPosition] = Convert.ToByte(target0[i]);
						    bufferPosition++;
						    i++;
					    } while(i < fieldLength);
				    }

				    byte lastByte = buffer[bufferPosition - 1];
				    sbyte lastByteDigit = (sbyte)(lastByte & 0x0f);

				    // A positive C sign nibble is sent as F, while D and F pass unchanged. For
				    // 12.3 with Length 5 and 1 decimal, the bytes 00 12 3C go out as 00 12 3F.
				    switch(lastByteDigit) {
					    case 0xd:
					    case 0xf:
						    break;
					    case 0xc:
						    buffer[bufferPosition - 1] = (byte)(lastByte | 0x0f);
						    break;
					    default:
                            object[] logParms = new object[]{lastByteDigit};
                            m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::ConvertVectorToServer", "Unknown character {0,2:X} representing sign in packed", logParms);
						    break;
				    }
			    }
                else if(type == XComFieldType.Clob ||
						    type == XComFieldType.Blob ||
						    type == XComFieldType.Alpha ||
						    type == XComFieldType.Date ||
						    type == XComFieldType.Datetime ||
						    type == XComFieldType.Char ||
						    type == XComFieldType.ShortChar ||
						    type == XComFieldType.Time) {
				    byte[] tempFieldValue;
				    // Clob and Blob send only the file name, with its directory stripped:
				    // folder/report.pdf sends report.pdf, after Unicode mapping and encoding.
				    if(type != XComFieldType.Clob && type != XComFieldType.Blob) {
					    tempFieldValue = GetFieldValue(field, data.Value);
				    }
				    else {
					    // remove the path from the local file name
					    string blobValue = data.Value.ToString();
					    blobValue = Path.GetFileName(blobValue);
					    MapUnicodeCharactersToServer(ref blobValue);
                        tempFieldValue = this.m_Encoding.GetBytes(blobValue);
				    }

				    // DBCS text is converted pair by pair with shift bytes, so the length on the
				    // wire can exceed the client length.
				    if(m_LanguageIsDBCS && field.DBCS) {
					    int dbcsLength = fieldLength;
					    // Update for RDMLX to take into account EBCDIC length. This will
					    // have been too small to start with in the buffer. Adjust the RDMLX
					    // length to include the additional required shift-in and shift-outs.
					    if(field.IsRdmlX) {
						    // When the shift bytes make the value longer, only the RDMLX block
						    // length is rewritten. The payload position is then restored so the
						    // data still starts after the header.
						    int newFieldLength = GetEbcdicDbcsLength(tempFieldValue);
						    if(newFieldLength > fieldLength) {
                                object[] lA2 = new object[]{ fieldLength, newFieldLength };
                                m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::ConvertVectorToServer", "Adjusting length for EBCDIC DBCS: Win={0} EBCDIC={1}", lA2);
						
						        // Affect only the RDMLX block length.
						        int originalBufferPosition = bufferPosition;
						        bufferPosition = newBufferPosition;
						        rdmlXFieldLength = newFieldLength + 8;
						        if(rdmlXFieldLength <= length) {
							        actualLength = rdmlXFieldLength;
							        for(int i = 0;i < BitConverter.GetBytes((UInt32)(rdmlXFieldLength)).Length;i++) {
								        buffer[bufferPosition] = BitConverter.GetBytes((UInt32)(rdmlXFieldLength))[i];
								        bufferPosition++;
							        }
						        }
						        else {
							        logParms2 = new object[]
                                    { field.Name, actualLength, rdmlXFieldLength };
							        m_Log.Log(LogLevel.Debug, 
								        "LorvaVel::XComDataConversion::ConvertVectorToServer",
								        "Ended - 3 - Name={0} BufLen={1} ReqLen={2}",
								        logParms2);                
						            return -(rdmlXFieldLength);
						        }    
						        // The payload is written at the original position, and dbcsLength
						        // lets the converter pad up to the enlarged size.
						        bufferPosition = originalBufferPosition;
						        dbcsLength = newFieldLength;
					        }
				        }
				        // The converter pads with 0x40 up to dbcsLength. If the value needs more
				        // bytes than that, it writes them all and no padding is added.
				        ConvertDBCSDataToServer(dbcsLength, 
												        tempFieldValue,
												        connectionType,
												        buffer,
												        bufferPosition);
			        }
			        else {
				        int i = 0;
				        if(i < fieldLength) {
					        do {
						        // Single-byte text is translated byte by byte. GetFieldValue has
						        // already padded the value to fieldLength with the encoding's
						        // space.
						        buffer[bufferPosition] = m_CtoSTranslationTable[tempFieldValue[i]];
						        bufferPosition++;
						        i++;
					        } while(i < fieldLength);
				        }
			        }
		        }
		        else {
                    // A type outside every branch is logged as an error and throws, so the buffer
                    // keeps whatever header bytes were already written.
                    object[] logParms = new object[]{type};
                    m_Log.Log(LogLevel.Error, "LorvaVel::XComDataConversion::ConvertVectorToServer", "Unknown field type {0}", logParms);
				    throw new XComGenericFieldException(m_Strings);
		        }
	        }
	    
            // The value is formatted for the log only when debug logging is on, which avoids the
            // cost of ToString otherwise.
            if (m_Log.Level >= LogLevel.Debug)
            {
                object[] logParms3 = new object[3] { field.Name, actualLength, data.Value };
                m_Log.Log(LogLevel.Debug,
                              "LorvaVel::XComDataConversion::ConvertVectorToServer",
                              "Ended - Fld={0} Len={1} Value={2}",
                              logParms3);
            }
            // For non-RDMLX fields this is ByteLength. For RDMLX fields it is the final block
            // length, header included.
            return actualLength;
	    }

	    public int ConvertVectorToClient(XComField field,
									     ConnectionType connectionType,
									     byte[] buffer,
									     int bufferPosition,
									     XComFieldValue data)
	    {
            // Reads one field starting at bufferPosition into data and returns the bytes it
            // occupies. RDMLX fields read the 8-byte header first, and the returned length
            // includes it.
            int fieldLength = field.ByteLength;
            // Scratch space for the header words and fixed-width numbers, sized for the largest, 8
            // bytes.
            byte[] tempFieldValue = new byte[8];
            int actualBufferLength;
            XComFieldType type = field.Type;
            if(field.IsRdmlX) {
                int i = bufferPosition;
                for(int j = 0;j < sizeof(UInt32);j++,i++) {
                    tempFieldValue[j] = buffer[i];
                }
                bufferPosition += sizeof(UInt32);
                // The state and length are read in BitConverter's byte order, the same order
                // ConvertVectorToServer writes them in.
                int state = (int)BitConverter.ToUInt32(tempFieldValue, 0);
                i = bufferPosition;
                for(int j = 0;j < sizeof(UInt32);j++,i++) {
                    tempFieldValue[j] = buffer[i];
                }
                bufferPosition += sizeof(UInt32);
                int systemLength = (int)BitConverter.ToUInt32(tempFieldValue, 0);
                // The header's length includes its own 8 bytes. A block length of 28 leaves a
                // 20-byte value.
                fieldLength = systemLength - 8;
                actualBufferLength = systemLength; // full length of the data segment
                // a value length of 0 means the server sent a null value
                if (fieldLength == 0)
                {
                    // A zero-length value is a SQL null. The payload branches below are skipped
                    // and only State is updated.
                    data.Value = null;
                }
                data.State = (uint) state;
	        }
	        else {
			    actualBufferLength = fieldLength;
            }
        
            if(fieldLength != 0 || !field.IsRdmlX) {
			    if(type == XComFieldType.Boolean) {
				    int i = bufferPosition;
				    short j;
				    for(j = 0;j < 4;j++,i++) {
					    tempFieldValue[j] = buffer[i];
				    }
				    data.Value = BitConverter.ToInt32(tempFieldValue, 0);				    
			    }
			    else if(type == XComFieldType.Integer) {
				    switch(fieldLength) {
					    case 1:
						    // A one-byte integer is stored as a byte, so values read back in the
						    // range 0 to 255.
						    data.Value = buffer[bufferPosition];
						    break;
					
					    case 2:
						    int i = bufferPosition;
						    short j;
						    for(j = 0;j < 2;j++,i++) {
							    tempFieldValue[j] = buffer[i];
						    }
						    data.Value = BitConverter.ToInt16(tempFieldValue, 0);
						    break;

					    case 4:
						    int k = bufferPosition;
						    short l;
						    for(l = 0;l < 4;l++,k++) {
							    tempFieldValue[l] = buffer[k];
						    }
						    data.Value = BitConverter.ToInt32(tempFieldValue, 0);
						    break;
	
					    case 8:
						    int m = bufferPosition;
						    short o;
						    for(o = 0;o < 8;o++,m++) {
							    tempFieldValue[o] = buffer[m];
						    }
						    data.Value = BitConverter.ToInt64(tempFieldValue, 0);
						    break;

					    // An unexpected length is logged and data.Value is left as it was.
					    default:
                            object[] logParms = new object[]{fieldLength};
                            m_Log.Log(LogLevel.Error, "LorvaVel::XComDataConversion::ConvertVectorToClient", "Unexpected byte length ({0}) for Integer", logParms);
						    break;
				    }
			    }
			    else if(type == XComFieldType.Float) {
                    if (fieldLength == sizeof(float))
                    {
					    int f4 = bufferPosition;
					    short f;
					    for(f = 0;f < 4;f++,f4++) {
						    tempFieldValue[f] = buffer[f4];
					    }
					    data.Value = BitConverter.ToSingle(tempFieldValue, 0);
				    }
				    else if(fieldLength == sizeof(double)) {
					    int d8 = bufferPosition;
					    short d;
					    for(d = 0;d < 8;d++,d8++) {
						    tempFieldValue[d] = buffer[d8];
					    }
					    data.Value = BitConverter.ToDouble(tempFieldValue, 0);
				    }
			    }
			    else if(type == XComFieldType.AlphaLower) {
				    int i = bufferPosition;
				    short j;
				    for(j = 0;j < 4;j++,i++) {
					    tempFieldValue[j] = buffer[i];
				    }
				    data.Value = BitConverter.ToInt32(tempFieldValue, 0);
			    }
			    else if(type == XComFieldType.Double) {
				    int i = bufferPosition;
				    short j;
				    for(j = 0;j < 8;j++,i++) {
					    tempFieldValue[j] = buffer[i];
				    }
				    data.Value = BitConverter.ToDouble(tempFieldValue, 0);
			    }
			    else if(type == XComFieldType.NChar || type == XComFieldType.NVarchar) {
				    // NChar and NVarchar are decoded from UTF-8 over exactly fieldLength bytes.
				    data.Value = SetFieldValue(field, buffer, bufferPosition, fieldLength);
			    }
			    else if((connectionType != ConnectionType.ClientToOS400 &&
			             connectionType != ConnectionType.ClientToVL400 &&
			             connectionType != ConnectionType.ClientToLinux) ||
			            type == XComFieldType.Binary ||
			            type == XComFieldType.Varbinary) {
				    data.Value = SetFieldValue(field, buffer, bufferPosition, fieldLength);
			    }
			    else if(type == XComFieldType.Signed) {
				    // clear the zone bits
				    int e = bufferPosition;
				    // Trace for Length 3 with bytes F1 F2 D5: the last byte becomes 0x45, the
				    // first two become 0x31 0x32, and SetFieldValue then reads -125. The buffer is
				    // changed in place.
				    short i = (short)fieldLength;
				    int j = bufferPosition + fieldLength - 1;
				    byte msb = buffer[j];
				    // A last byte whose zone is below 0xF is the sign carrier. A C zone is positive
				    // and becomes an ASCII digit; otherwise masking with 0x4f keeps the 0x40 bit
				    // that SetFieldValue reads as negative. Example: 0xD5 becomes 0x45.
				    if(msb < 0xf0) {
					    
					    if((msb & 0xf0) == 0xc0) {
						    buffer[j] = (byte)((msb & 0x0f) | 0x30);
					    }
					    else {
						    buffer[j] = (byte)(msb & 0x4f);
					    }
					    i--;
				    }
				    short j2 = 0;
				    if(j2 < i) {
					    do {
						    // Only the bytes before the sign carrier lose their zone; when the
						    // last byte had a 0xF zone it is masked too.
						    buffer[e] = (byte)(buffer[e] & 0x3f);
						    e++;
						    j2++;
					    } while(j2 < i);
				    }
				    data.Value = SetFieldValue(field, buffer, bufferPosition, fieldLength);
			    }
			    else if(type == XComFieldType.Packed) {
				    int j = bufferPosition + fieldLength - 1;
				    byte msb = buffer[j];
				    sbyte msbDigit0 = (sbyte)(msb & 0x0f);

				    // A C sign nibble is rewritten to F, matching the server side, and
				    // SetFieldValue treats only D as negative.
				    switch(msbDigit0) {
					    case 0xc:
						    buffer[j] = (byte)(msb | 0x0f);
						    break;
					    case 0xd:
						    break;
					    case 0xf:
						    break;
					    default:
						    object[] logParms = new object[]{msbDigit0};
                            m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::ConvertVectorToClient", "Unknown character {0,2:X} representing sign in packed", logParms);
                            break;
				    }
				    data.Value = SetFieldValue(field, buffer, bufferPosition, fieldLength);
			    }
			    else if(type == XComFieldType.Date ||
					    type == XComFieldType.Datetime ||
					    type == XComFieldType.Char ||
					    type == XComFieldType.Time ||
					    type == XComFieldType.ShortChar ||
					    type == XComFieldType.Clob ||
					    type == XComFieldType.Blob ||
					    type == XComFieldType.Alpha) {
				
				    // DBCS text is converted into a scratch array sized fieldLength. The converter
				    // pads that array with 0x20 up to its end before SetFieldValue reads it.
				    if(m_LanguageIsDBCS && field.DBCS) {
					    tempFieldValue = new byte[fieldLength];
					    ConvertDBCSDataToClient(fieldLength,
											    buffer,
											    bufferPosition,
											    connectionType,
											    tempFieldValue,
											    0);
					    data.Value = SetFieldValue(field,
									    tempFieldValue,
									    0,
									    fieldLength);
				    }
				    else {
					    // The result is limited to the field's character length, even when the
					    // byte length is larger.
					    int charValueLength = field.Length;
					    char[] charValue = new char[charValueLength];
					    // The value ends at the first zero byte inside the field. Without one, the
					    // full fieldLength is used.
					    int actualTargetLength = Array.IndexOf(buffer, (byte)0, bufferPosition, fieldLength);
					    if(actualTargetLength == -1) {
						    actualTargetLength = fieldLength;
					    }
					    else {
						    actualTargetLength = actualTargetLength - bufferPosition;
					    }

					    if(actualTargetLength > charValueLength) {
						    actualTargetLength = charValueLength;
					    }
					    int j = 0;
					    if(j < actualTargetLength) {
						    do {
							    // Each translated byte becomes a char directly, with no m_Encoding
							    // decoding and no Unicode mapping on this path.
							    charValue[j] = (char)m_StoCTranslationTable[buffer[bufferPosition]];
							    bufferPosition++;
							    j++;
						    } while(j < actualTargetLength);
					    }
					    // Positions that were never filled are '\0' and are removed along with
					    // trailing spaces.
					    data.Value = ((new string(charValue)).TrimEnd(' ', '\0'));
				    }
			    }
			    else {
                    object[] logParms = new object[]{type};
                    m_Log.Log(LogLevel.Error, "LorvaVel::XComDataConversion::ConvertVectorToClient", "Unknown field type {0}", logParms);
				    throw new XComGenericFieldException(m_Strings);
			    }
		    }
            if (m_Log.Level >= LogLevel.Debug)
            {
                object[] logParms = new object[3] { field.Name, actualBufferLength, data.Value };
                m_Log.Log(LogLevel.Debug,
                              "LorvaVel::XComDataConversion::ConvertVectorToClient",
                              "Ended - Fld={0} Len={1} Value={2}",
                              logParms);
            }
	        // The caller advances by this value: ByteLength, or for RDMLX fields the block length
	        // including the 8 header bytes.
	        return actualBufferLength;
	    }
	
	    public void MapUnicodeCharactersToServer(char[] charArray)
	    {
		    // Rewrites the array in place. Mapped characters replace their source, and the result
		    // is space-padded back to the original length.
		    int length = charArray.Length;

		    if(m_CtoSUnicodeMappings != null && length > 0) {
			    uint c;
                string stringX = "";
			    int i = 0;
			    if(i < length) {
				    do {
					    c = charArray[i];
					    // A high surrogate is combined with the next char into one key, high << 16
					    // | low: U+D83D followed by U+DE00 gives 0xD83DDE00.
					    if((c >= 0xD800) && (c <= 0xDBFF)) {		// first (high) 's-code surrogate pair'
						    i++;
						    c = (uint) charArray[i] | (c << 16);	// next (low) 's-code surrogate pair'
                            object[] logParms = new object[]{c};
                            m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::MapUnicodeCharactersToServer", "Surrogate Pair {0,4:X}", logParms);
					    }

					    if(m_CtoSUnicodeMappings.ContainsKey(c)) {
						    // The mapped value is cast to char, so only its low 16 bits are
						    // written.
						    stringX += (char)m_CtoSUnicodeMappings[c];
					    }
					    else {
						    // An unmapped pair is written back as both of its original chars.
						    if((c >> 16) > 0) {
							    stringX += (char)(c >> 16);
						    }
						    stringX += (char)c;
					    }
					    i++;
				    } while(i < length);
			    }
			    // Each input char or pair produces at most as many chars as it consumed, so the
			    // result never exceeds length, and PadRight makes it exactly length.
			    stringX.PadRight(length).CopyTo(0, charArray, 0, length);
		    }
	    }

	    public void MapUnicodeCharactersToServer(ref string stringX)
	    {
		    // Applies the same mapping as the array overload but replaces the string instead of
		    // padding it, so the result can be shorter than the input.
		    int length = stringX.Length;

		    if(m_CtoSUnicodeMappings != null && length > 0) {
			    uint c;
                string mappedString = "";
			    int i = 0;
			    if(i < length) {
				    do {
					    c = stringX[i];
					    if((c >= 0xD800) && (c <= 0xDBFF)) {		// first (high) 's-code surrogate pair'
						    i++;
						    c = (uint) stringX[i] | (c << 16);	// next (low) 's-code surrogate pair'
                            object[] logParms = new object[]{c};
                            m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::MapUnicodeCharactersToServer", "Surrogate Pair {0,4:X}", logParms);
					    }

					    if(m_CtoSUnicodeMappings.ContainsKey(c)) {
						    mappedString += (char)m_CtoSUnicodeMappings[c];
					    }
					    else {
						    if((c >> 16) > 0) {
							    mappedString += (char)(c >> 16);
						    }
						    mappedString += (char)c;
					    }
					    i++;
				    } while(i < length);
			    }
			    // The mapped string replaces the caller's string only when mappings exist and the
			    // input is not empty.
			    stringX = mappedString;
		    }
	    }

	    public void MapUnicodeCharactersToClient(ref string stringX)
	    {
		    int length = stringX.Length;

		    // Uses the server-to-client dictionary. Its values can hold two 16-bit halves, which
		    // lets one server character expand to a surrogate pair.
		    if(m_StoCUnicodeMappings != null && length > 0) {
			    uint c;
                string mappedString = "";
			    int i = 0;
			    if(i < length) {
				    do {
					    c = stringX[i];
					    if((c >= 0xD800) && (c <= 0xDBFF)) {		// first (high) 's-code surrogate pair'
						    i++;
						    c = (uint) stringX[i] | (c << 16);	// next (low) 's-code surrogate pair'
                            object[] logParms = new object[]{c};
                            m_Log.Log(LogLevel.Debug, "LorvaVel::XComDataConversion::MapUnicodeCharactersToClient", "Surrogate Pair {0,4:X}", logParms);
					    }
					    if(m_StoCUnicodeMappings.ContainsKey(c)) {				
						    // The high half is emitted only when it is nonzero. A value of 0x0041
						    // gives one char, and 0xD83DDE00 gives two.
						    uint client = m_StoCUnicodeMappings[c];
						    char highBytes = (char)(client >> 16);
						    if(highBytes > 0) {
							    mappedString += (char)(highBytes);
						    }
						    char lowBytes = (char)(client);
						    // A mapping to 0 emits nothing, so that server character disappears
						    // from the result.
						    if(lowBytes > 0) {
							    mappedString += (char)(lowBytes);
						    }						
					    }
					    else {
						    if((c >> 16) > 0) {
							    mappedString += (char)(c >> 16);
						    }
						    mappedString += (char)c;
					    }
					    i++;
				    } while(i < length);
			    }
			    stringX = mappedString;
		    }
	    }

	    // ------------
	    // internal methods
	    // ------------
    
        internal byte[] GetFieldValueAsString(object rawValue)
        {
            //I believe when storing the value we should as well stream it
            // as the user provides. e.g.Session.QSetValue("LOGN_NAME", "123456")
            // should store it as "123456" but not 123456.
            return this.m_Encoding.GetBytes(rawValue.ToString());
        }

        /// <summary>
        /// Encodes a value as the server reads it, the inverse of SetFieldValue and ConvertFieldValue:
        /// Packed as BCD with a C/D sign nibble, Signed as digits with 0x40 set in the last byte when
        /// negative, Binary as its bytes, NChar as UTF-8, Boolean as "1"/"0", other numbers as text,
        /// and text types in m_Encoding, padded with blanks (binary with zeros) to the field's length.
        /// </summary>
        internal byte[] GetFieldValue(XComField field, object rawValue)
        {
            // Packed and Signed values are scaled to whole digits. A null value encodes as zero.
            XComFieldType type = field.Type;
            if (type == XComFieldType.Packed || type == XComFieldType.Signed)
            {
                decimal number = rawValue == null ? 0m : Convert.ToDecimal(rawValue, System.Globalization.CultureInfo.InvariantCulture);
                // Packed always uses an odd number of digits, leaving room for the sign nibble:
                // Length 4 and Length 5 both give 5 digits in 3 bytes.
                int count = type == XComFieldType.Packed ? (field.Length / 2) * 2 + 1 : field.Length;
                // The absolute value is scaled by 10^Decimals and rounded with Math.Round's
                // default to-even rule: 12.34 with 1 decimal gives 123, and 12.5 with 0 decimals
                // gives 12.
                string digits = Math.Round(Math.Abs(number) * (decimal)Math.Pow(10, field.Decimals), 0)
                    .ToString("0", System.Globalization.CultureInfo.InvariantCulture).PadLeft(count, '0');
                // Only the rightmost count digits are kept, so a value too large for the field
                // loses its high digits: 1234567 in 5 digits becomes 34567.
                digits = digits.Substring(digits.Length - count);
                byte[] result = new byte[type == XComFieldType.Packed ? (count + 1) / 2 : count];
                for (int i = 0; i < count; i++)
                {
                    if (type == XComFieldType.Signed)
                        result[i] = (byte)digits[i];
                    else
                        result[i / 2] |= (byte)((digits[i] - '0') << ((i % 2) == 0 ? 4 : 0));
                }
                if (type == XComFieldType.Packed)
                    result[result.Length - 1] |= (byte)(number < 0 ? 0x0d : 0x0c);
                else if (number < 0)
                    result[result.Length - 1] |= 0x40;
                return result;
            }
            // NChar is UTF-8 with no Unicode mapping and no padding.
            if (type == XComFieldType.NChar || type == XComFieldType.NVarchar)
                return System.Text.Encoding.UTF8.GetBytes(rawValue == null ? "" : rawValue.ToString());
            // Boolean becomes the single character 1 or 0 in the session encoding, and null counts
            // as false.
            if (type == XComFieldType.Boolean)
                return this.m_Encoding.GetBytes(rawValue != null && Convert.ToBoolean(rawValue) ? "1" : "0");
            // Other numeric types are sent as text formatted with the server's number culture, so
            // the decimal separator follows ServerNumberCultureInfo.
            if (type == XComFieldType.Integer || type == XComFieldType.Float || type == XComFieldType.Double ||
                type == XComFieldType.Decimal)
                return this.m_Encoding.GetBytes(Convert.ToString(rawValue, ServerNumberCultureInfo));

            bool binary = type == XComFieldType.Binary || type == XComFieldType.Varbinary;
            // A byte array passes through untouched. Only other values are mapped and encoded, and
            // binary fields skip the Unicode mapping.
            byte[] value = rawValue as byte[];
            if (value == null)
            {
                string text = rawValue == null ? "" : rawValue.ToString();
                if (!binary)
                    MapUnicodeCharactersToServer(ref text);
                value = this.m_Encoding.GetBytes(text);
            }
            // The target length is the data length for RDMLX fields (0 for null) and ByteLength
            // otherwise.
            int length = field.IsRdmlX ? (rawValue == null ? 0 : field.GetDataLength(rawValue)) : field.ByteLength;
            if (value.Length < length)
            {
                int used = value.Length;
                Array.Resize(ref value, length);
                for (int i = used; i < length; i++)
                    value[i] = binary ? (byte)0 : this.m_Encoding.GetBytes(" ")[0];
            }
            return value;
        }

        internal object SetFieldValue(XComField field,
									  byte[] buffer,
									  int bufferPosition,
									  int length)
        {
            // Turns a field's raw bytes back into a client value. Packed and Signed become double,
            // Binary stays bytes, NChar is decoded as UTF-8, and everything else becomes trimmed
            // text in m_Encoding.
            XComFieldType type = field.Type;
            /*
             * A serious hack to allow the number decimal separator to be changed
             */
            char nds = ServerNumberDecimalSeparator[0];

            if (type == XComFieldType.Packed)
            {
                /* The number in buffer is held as a series of digits, two to a byte. The
                 * low nibble of the last byte holds the sign; 13 means a negative value.
                 */
                int numberLength = field.Length;
                int decimals = field.Decimals;
                // One extra slot holds the decimal point. Trace for 00 12 3D with Length 5 and 1
                // decimal: the digits read 00123, the shift below makes 0012.3, and the value is
                // -12.3.
                char[] iBuffer = new char[numberLength + 1];
                int iBufferPos = 0;
                byte aByte = buffer[bufferPosition];

                // With an odd digit count the first byte holds two digits. With an even count, its
                // high nibble is padding and is skipped.
                if ((numberLength % 2) != 0) {
                    /* We have an odd number of digits so take only the left nibble this
                     * time round.
                     */
                    iBuffer[0] = (char)(((aByte) >> 4) | 0x30);
                    iBufferPos = 1;
                }
                iBuffer[iBufferPos] = (char)((aByte & 0x0f) | 0x30);
                iBufferPos++;

                if (numberLength > 1)
                {
                    /* There are digits to go */
                    int i = 0;
                    int posn = bufferPosition + 1;
                    // The middle bytes are counted from the byte length passed in, not from the
                    // digit count: the first and last bytes are handled separately.
                    if (i < (length - 2))
                    {
                        do
                        {
                            aByte = buffer[posn + i];
                            iBuffer[iBufferPos] = (char)((aByte) >> 4 | 0x30);
                            iBufferPos++;
                            iBuffer[iBufferPos] = (char)((aByte & 0x0f) | 0x30);
                            iBufferPos++;
                            i++;
                        } while (i < (length - 2));
                    }
                    /* The last byte contains the remaining digit (if there is one) and contains
                     * the sign.
                     */
                    aByte = buffer[(length + bufferPosition) - 1];
                    iBuffer[iBufferPos] = (char)((aByte) >> 4 | 0x30);
                }
                // Only a sign nibble of 13 (D) counts as negative. C and F are both read as
                // positive.
                bool negative = ((aByte & 0x0f) == 13 ? true : false);

                /* The number in the buffer is one digit longer so that decimal places can 
                 * be inserted. Check that the number has decimal places before working 
                 * them back and ammend the length in the meantime
                 */
                int ibufferLength = numberLength;
                // Starting at the end, the last Decimals digits shift one place right, which opens
                // the slot where the separator goes.
                int i2 = 0;
                if (i2 < decimals)
                {
                    do
                    {
						if(ibufferLength < 1) {
							break;
						}
                        iBuffer[ibufferLength] = iBuffer[ibufferLength-1];
                        i2++;
                        ibufferLength--;
                    } while (i2 < decimals);
                }

                /* Now insert the point to produce a decimal number */
                iBuffer[ibufferLength] = nds;
                // The separator in iBuffer and the culture used to parse both come from the
                // server's number settings, so they agree.
                double nValue = Double.Parse(new String(iBuffer), ServerNumberCultureInfo);
                if (negative) {
                    nValue = -nValue; 
                }
                return nValue;
            }
            if (type == XComFieldType.Signed)
            {
                /* The number in buffer is held as a series of digits. A set 0x40 bit
                 * in the last byte marks a negative number.
                 */
                int numberLength = field.Length;
                int decimals = field.Decimals;
                char[] iBuffer = new char[numberLength + 1];
                // Integer digits are copied first, then the separator, then the decimal digits,
                // each byte used directly as a character.
                short leftDigits = (short)(numberLength - decimals);
                int iBufferPos = 0;
                int j = bufferPosition;
                int i = 0;
                if (i < leftDigits)
                {
                    do
                    {
                        iBuffer[i] = (char)(buffer[j]);
                        j++;
                        i++;
                    } while (i < leftDigits);
                }
                iBufferPos = i;
                if (decimals > 0)
                {
                    /* Put the decimal point in place and process the number */
                    iBuffer[iBufferPos] = nds;
                    iBufferPos++;
                    if (iBufferPos < (numberLength + 1))
                    {
                        do
                        {
                            iBuffer[iBufferPos] = (char)(buffer[j]);
                            j++;
                            iBufferPos++;
                        } while (iBufferPos < (numberLength + 1));
                    }
                }
                // The last byte carries the sign: a set 0x40 bit means negative, as
                // ConvertVectorToClient leaves it after masking.
                byte aByte = buffer[j - 1];
                bool negative = ((aByte & 0x40) == 0 ? false : true);
                if (negative == true)
                {
                    // The marked byte is turned back into its plain digit before parsing: 0x45
                    // becomes '5'.
                    iBuffer[iBufferPos - 1] = (char)((aByte & 0x0f) | 0x30);
                }
                double nValue = Double.Parse(new String(iBuffer), ServerNumberCultureInfo);
                if (negative == true)
                {
                    nValue = -nValue;
                }
                return nValue;
            }
            if(type == XComFieldType.Binary ||
					    type == XComFieldType.Varbinary) {
                // Binary values are copied into a new array of exactly length bytes.
                byte[] bBuffer = new byte[length];
                int i = 0;
                if (i < length)
                {
                    do
                    {
                        bBuffer[i] = buffer[bufferPosition];
                        bufferPosition++;
                        i++;
                    } while (i < length);
                }
                return bBuffer;
            }
            if (type == XComFieldType.NChar ||
                    type == XComFieldType.NVarchar)
            {
                // UTF-8
                return System.Text.Encoding.UTF8.GetString(buffer, bufferPosition, length);
            }
       
         
            { /* Catch all is ASCII */
                // Text is collected into a zeroed array and decoded. The unused zero tail is
                // removed by the final TrimEnd.
                int targetCount = field.Length;
                byte[] targetBuffer;
                if (type == XComFieldType.Blob ||
                    type == XComFieldType.Clob)
                {
                    // Blob and Clob values, which carry a file name, use a fixed 257-byte array
                    // instead of the field length.
                    targetBuffer = new byte[257];
                }
                else
                {
                    targetBuffer = new byte[targetCount];
                }

                int targetLength;
                // Datetime copies field.Length bytes without looking for a zero terminator.
                if (type == XComFieldType.Datetime)
                {
                    // Don't trim its a timestamp's internal binary version. The byte values contain 
                    // things like the precision
                    targetLength = targetCount;
                }
                else
                {
                    // Other text stops at the first zero byte within length, or uses the full
                    // length when there is none.
                    targetLength = Array.IndexOf<byte>(buffer, 0, bufferPosition, length);
                    if (targetLength == -1)
                    {
                        targetLength = length;
                    }
                    else
                    {
                        targetLength -= bufferPosition;
                    }
                }

                int i = 0;
                if (i < targetLength)
                {
                    do
                    {
                        targetBuffer[i] = buffer[bufferPosition];
                        bufferPosition++;
                        i++;
                    } while (i < targetLength);
                }
                // The whole target array is decoded, including its zero tail, and the Unicode
                // mapping is applied before trimming.
                string stringX = this.m_Encoding.GetString(targetBuffer);
                MapUnicodeCharactersToClient(ref stringX);
                return stringX.TrimEnd(' ', '\0');
            }
        }

		internal object ConvertFieldValue(XComField field, byte[] data)
		{
            /*
             * The client can get the platform's native format or
             * as a string.
             */
            string value = this.m_Encoding.GetString(data);
            // The value is mapped to client characters before any parsing, so numbers are parsed
            // from the mapped text.
            MapUnicodeCharactersToClient(ref value);
            // TrimEnd with null removes trailing white-space characters.
            value = value.TrimEnd((Char[])null);

            switch (field.Type)
            {
                case XComFieldType.Signed :
                case XComFieldType.Packed :
                    /*
                     * If the number is negative move the sign to the front ..
                     */
                    if (value[value.Length - 1] == '-')
                    {
                        // A trailing minus is moved to the front so the parsers accept it: 12.50-
                        // becomes -12.50.
                        value = "-" + (value.TrimEnd('-'));
                    }
                    // While the session is starting, a LOPN_REL value beginning with 11 sets the
                    // server decimal separator from its third character: 11,0 makes the separator
                    // a comma before the value itself is parsed.
                    if (IsSessionInitialising == true)
                    {
                        /*
                         *  HACK to change the number separator to the correct one
                         *  when talking to level 11 and above.
                         */
                        if (field.Name.Equals("LOPN_REL"))
                        {
                            if (value.StartsWith("11"))
                            {
                                if (value.Length > 2)
                                {
                                    char separator = value[2];
                                    System.Globalization.NumberFormatInfo nf =
                                        ServerNumberCultureInfo.NumberFormat;
                                    // This changes the NumberFormat object shared through
                                    // ServerNumberCultureInfo, so every later parse and format
                                    // that uses the culture picks up the new separator.
                                    nf.NumberDecimalSeparator =
                                        separator.ToString();
                                }
                            }
                        }
                    }
                    return Decimal.Parse(value, ServerNumberCultureInfo);
                case XComFieldType.Double :
                    if (value[value.Length - 1] == '-')
                    {
                        value = "-" + (value.TrimEnd('-'));
                    }
                    return Double.Parse(value, ServerNumberCultureInfo);
                case XComFieldType.Decimal :
                case XComFieldType.Float :
                    if (value[value.Length - 1] == '-')
                    {
                        value = "-" + (value.TrimEnd('-'));
                    }
                    if (field.Type == XComFieldType.Decimal)
                    {
                        return Decimal.Parse(value, ServerNumberCultureInfo);
                    }
                    return float.Parse(value, ServerNumberCultureInfo);
                case XComFieldType.Integer :
                case XComFieldType.AlphaLower :
                    if (value[value.Length - 1] == '-')
                    {
                        value = "-" + (value.TrimEnd('-'));
                    }
                    return Int32.Parse(value, ServerNumberCultureInfo);
                case XComFieldType.Boolean :
                    // Boolean text is parsed as an integer. Zero gives false and any other number
                    // gives true.
                    if (Int32.Parse(value, ServerNumberCultureInfo)== 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }

                case XComFieldType.Varbinary :
                case XComFieldType.Binary :
                    // Binary types return the input array itself, not a copy.
                    return data;
                case XComFieldType.NChar :
                case XComFieldType.NVarchar :
                    return System.Text.Encoding.UTF8.GetString(data);
                case XComFieldType.Date :
                case XComFieldType.Time :
                case XComFieldType.Datetime :
                case XComFieldType.Char :
                case XComFieldType.CharLower :
                case XComFieldType.ShortChar :
                case XComFieldType.Clob :
                case XComFieldType.Blob :
                default :
                    return (value);
            }
		}
        // -----------------
		// private methods
		// -----------------
        private int ConvertDBCSDataToServer(int length,
											byte[] data,
											ConnectionType connectionType,
											byte[] buffer,
											int bufferPosition)
		{
            // Converts client double-byte text to server form. Single bytes go through the SBCS
            // table, and runs of pairs are wrapped between 0x0E and 0x0F. Returns the bytes
            // written, including padding.
            object[] logParms;
            logParms = new object[0];
            m_Log.Log(LogLevel.Notice,
							    "LorvaVel::XComDataConversion::ConvertDBCSDataToServer",
							    "Started",
							    logParms);
			if(data == null) {
				throw new XComNullPointerPassedException(m_Strings,
														   "LorvaVel::XComDataConversion::ConvertDBCSDataToServer");
			}

			int targetLength;
			// A negative length asks for the natural size from GetEbcdicDbcsLength. Any other
			// length is the padded target size.
			if(length < 0) {	
				length = data.GetLength(0);
				targetLength = GetEbcdicDbcsLength(data);
			}
			else {
				targetLength = length;
			}

			// An empty input writes nothing, not even padding.
			if(data.GetLength(0) <= 0) {
				return (0);
			}

			bool leadByte = true;
			byte clientByte0 = 0;
			bool shiftOut = false;
			// Trailing spaces (32) are excluded from conversion, so any room after the converted
			// bytes is filled with padding instead.
			int sourceLength = data.GetLength(0) - 1;
			if(sourceLength > 0) {
				do {
					if(data[sourceLength] != 32) {
						break;
					}
					sourceLength--;
				} while(sourceLength > 0);
			}

			sourceLength++;

            logParms = new object[]{length, sourceLength, targetLength};
            m_Log.Log(LogLevel.Debug, 
                "LorvaVel::XComDataConversion::ConvertDBCSDataToServer", 
                "Len:<{0}> SourceLen:<{1}> TargetLen:<{2}>", 
                logParms);
			int targetPosition = bufferPosition;
			int i = 0;
			if(i < sourceLength) {
				do {
					byte clientByte = data[i];
					if(leadByte == true) {
						// A byte with a row in the client DBCS table is held as the lead byte
						// until its trail byte arrives.
						if(m_CtoSTransTableDBCS[clientByte] != null) {
							clientByte0 = clientByte;
							leadByte = false;
						}
						else {
							if(shiftOut == true) {
								// Leaving a run of pairs writes 0x0F before the next single byte.
								buffer[targetPosition] = 0x0f;
								targetPosition++;
								shiftOut = false;
							}
							buffer[targetPosition] = m_CtoSTranslationTable[clientByte];
							targetPosition++;
						}
					}
					else {
						if(shiftOut != true) {
							// Entering a run of pairs writes 0x0E once, before the first pair.
							buffer[targetPosition] = 0x0E;
							targetPosition++;
							shiftOut = true;
						}
						byte[][] ctosBuffer2 = m_CtoSTransTableDBCS[clientByte0];
						byte[] ctosBuffer3 = null;
						if(ctosBuffer2 != null) {								
							ctosBuffer3 = ctosBuffer2[clientByte];
						}
						if(ctosBuffer3 != null) {
							buffer[targetPosition] = ctosBuffer3[0];
							targetPosition++;
							buffer[targetPosition] = m_CtoSTransTableDBCS[clientByte0][clientByte][1];
							targetPosition++;
						}
						else {
							// A pair missing from the table becomes 0x77 0x77, which keeps the
							// output two bytes wide.
							buffer[targetPosition] = 0x77;//'w'
							targetPosition++;
							buffer[targetPosition] = 0x77;//'w'
							targetPosition++;
						}
						leadByte = true;
					}
					i++;
				} while(i < sourceLength);
			
				// Input that ends on a lead byte with no trail byte throws, and the buffer keeps
				// the bytes already written.
				if(leadByte != true) {
					throw new XComDBCSTranslationException(
										m_Strings.MString(15));
				}

				if(shiftOut == true) {
					buffer[targetPosition] = 0x0f;
					targetPosition++;
				}
			}
			// Pads with 0x40 up to targetLength. When the conversion already exceeds it, nothing
			// is padded: 10 bytes written with a target of 8 returns 10.
			int j = targetLength + bufferPosition;
			if(targetPosition < j) {
				do {
					buffer[targetPosition] = 0x40;
					targetPosition++;
				} while(targetPosition < j);
			}
            object[] lA = new object[0];
            m_Log.Log(LogLevel.Notice,
							    "LorvaVel::XComDataConversion::ConvertDBCSDataToServer",
							    "Ended",
							    lA);
			return (targetPosition - bufferPosition);
		}
        private int ConvertDBCSDataToClient(int length,
										    byte[] data,
										    int dataPosition,
										    ConnectionType connectionType,
										    byte[] buffer,
										    int bufferPosition)
	    {
            object[] logParms = new object[0];
            m_Log.Log(LogLevel.Notice,
							    "LorvaVel::XComDataConversion::ConvertDBCSDataToClient",
							    "Started",
							    logParms);
		    // Converts server text back to client bytes. 0x0E enters pair mode and 0x0F leaves it,
		    // and each pair is looked up in the server DBCS table.
		    byte serverByte = 0;
		    bool serverFirstByte = true;
		    bool inDBCS = false;
		    // This count, length minus the shift bytes present, serves only the debug log below.
		    int targetLength = length;
		    int i = dataPosition;
		    if(i < (dataPosition + length)) {
			    do {
				    byte serverByte1 = data[i];
				    if(serverByte1 == 0x0e || serverByte1 == 0x0f) {
					    targetLength--;
				    }
				    i++;
			    } while(i < (dataPosition + length));
		    }

		    // Trailing 0x40 padding is excluded. The scan stops at dataPosition, so at least one
		    // byte is always processed.
		    int sourceLength = (dataPosition + length) - 1;
		    if(sourceLength > dataPosition) {
			    do {
				    if(data[sourceLength] != 0x40) {
					    break;
				    }
				    sourceLength--;
			    } while(sourceLength > dataPosition);			
		    }
            sourceLength = sourceLength - dataPosition + 1;
            logParms = new object[]{length, sourceLength, targetLength}; 
            m_Log.Log(LogLevel.Debug, 
                "LorvaVel::XComDataConversion::ConvertDBCSDataToClient", 
                "Len:<{0}> SourceLen:<{1}> TargetLen:<{2}>", 
                logParms);
		    int targetPosition = bufferPosition;
		    i = 0;
		    if(i < sourceLength) {
			    do {
				    byte serverByte1 = data[i+dataPosition];
				    if(inDBCS == false) {
					    // Outside pair mode, 0x0E switches modes and is not copied. Every other
					    // byte is translated through the SBCS table.
					    if(serverByte1 == 0x0E) {
						    inDBCS = true;
					    }
					    else {
						    buffer[targetPosition] = m_StoCTranslationTable[serverByte1];
						    targetPosition++;
					    }
				    }
				    else {
					    if(serverByte1 == 0x0F) {
						    inDBCS = false;
						    if(serverFirstByte == false) {
							
							    // A 0x0F arriving between the two bytes of a pair throws.
							    throw new XComDBCSTranslationException(
								    m_Strings.MString(17));
						    }
					    }
					    else {
						    if(serverFirstByte == true) {
							    serverByte = serverByte1;
							    serverFirstByte = false;
						    }
						    else {
							    // Pairs missing from the table become 0x77 0x77, mirroring the
							    // server direction.
							    byte[][] stocBuffer = m_StoCTransTableDBCS[serverByte];
							    byte[] stocBuffer2 = null;
							    if(stocBuffer != null) {								
								    stocBuffer2 = stocBuffer[serverByte1];
							    }
							    if(stocBuffer2 != null) {
								    buffer[targetPosition] = stocBuffer2[0];
								    targetPosition++;
								    buffer[targetPosition] = m_StoCTransTableDBCS[serverByte][serverByte1][1];
								    targetPosition++;
							    }
							    else {
								    buffer[targetPosition] = 0x77;//'w'
								    targetPosition++;
								    buffer[targetPosition] = 0x77;//'w'
								    targetPosition++;
							    }
							    serverFirstByte = true;
						    }
					    }
				    }
				    i++;
			    } while(i < sourceLength);

			    // Data ending while still in pair mode, with no closing 0x0F, throws.
			    if(inDBCS == true) {
				    throw new XComDBCSTranslationException(
									    m_Strings.MString(18));
			    }		
		    }

		    // Pads the whole rest of buffer with 0x20 up to buffer.Length, not just up to length.
		    if(targetPosition < buffer.Length) {
			    do {
				    buffer[targetPosition] = 0x20;
				    targetPosition++;
			    } while(targetPosition < buffer.Length);
		    }
		    object[] lA = new object[0];
		    m_Log.Log(LogLevel.Notice,
							    "LorvaVel::XComDataConversion::ConvertDBCSDataToClient",
							    "Ended",
							    lA);
		    // The count covers everything from bufferPosition to the end of buffer, padding
		    // included.
		    return (targetPosition - bufferPosition);
	    }
    }
}
