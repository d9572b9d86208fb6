using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace LorvaVel
{
    /// <summary>
    /// This class provides a single point of contact for retrieving text error messages that have been localized.  A compressed message file for each
    /// language is compiled into the C# assembly.  This class has a dictionary that associates the error code with the string in the proper language.  
    /// </summary>
    public class MultilingualString
    {
        public const string LANGUAGE_ENG="ENG";
        public const string LANGUAGE_FRA="FRA";
        public const string LANGUAGE_JPN="JPN";
        Dictionary<System.Int16, String> m_Strings = new Dictionary<System.Int16, String>();
        public MultilingualString(string language)
        {

            System.Text.Encoding encodingType;
            if (String.Compare(language, LANGUAGE_ENG,true) == 0)
            {
                encodingType = System.Text.Encoding.GetEncoding(1252);
            }
            else if (String.Compare(language, LANGUAGE_FRA, true) == 0)
            {
                encodingType = System.Text.Encoding.GetEncoding(1252);
            }
            else if (String.Compare(language,LANGUAGE_JPN,true)==0)
            {
                encodingType = System.Text.Encoding.GetEncoding(932);
            }
            else
            {
                // Null or unrecognized languages fall back to English with code page 1252.
                language = LANGUAGE_ENG;
                encodingType = System.Text.Encoding.GetEncoding(1252);
            }

            // For example FRA gives "MultilingualStrings.x_fra.txt.gz".
            String resourceFile = "MultilingualStrings.x_"+language.ToLower()+".txt.gz";

            //Read the file from the embedded library.
            Assembly a = Assembly.GetExecutingAssembly();
            // A missing resource makes GetManifestResourceStream return null, and the GZipStream
            // constructor then throws ArgumentNullException.
            System.IO.Compression.GZipStream s = new System.IO.Compression.GZipStream(a.GetManifestResourceStream(resourceFile), System.IO.Compression.CompressionMode.Decompress);
            byte[] lineBuffer = new byte[4096];
            Int16 lineLength = 0;
            int b = s.ReadByte();
            while (b != -1)
            {
                // A blank line, or the end of the stream, ends the table.
                if ((b == '\r') || (b == '\n'))//carraige return or newline
                {
                    break;//we are done in the file.
                }
                // Four ASCII digits form the message number, e.g. bytes '0','0','2','3' give
                // 0*1000+0*100+2*10+3 = 23; the digits are not validated.
                Int16 messageNumber = (Int16)((b - 0x30) * 1000 + (s.ReadByte() - 0x30) * 100 + (s.ReadByte() - 0x30) * 10 + (s.ReadByte() - 0x30));
                s.ReadByte();  //Burn the semi-colon

                Array.Clear(lineBuffer, 0, lineLength);  //Clear out old values.
                
                byte c;
                lineLength = 0;
                do
                {
                    // Each message line, including its line break, must fit in the 4096-byte
                    // buffer.
                    lineBuffer[lineLength++] = c= (byte)s.ReadByte();
                } while (c != 0x0a);
                // Dropping two bytes assumes every line ends in CR LF.
                string messageString = encodingType.GetString(lineBuffer, 0, lineLength - 2);  //Convert with the language encoding, minus the line break.

                // A repeated message number throws ArgumentException.
                m_Strings.Add(messageNumber, messageString);
 
                b = s.ReadByte();

            }


        }

        /// <summary>
        /// Numbers of the messages that the runtime's exceptions format; the texts are in the
        /// embedded MultilingualStrings.x_{eng,fra,jpn}.txt.gz tables (sources in LorvaVel/Resources).
        /// </summary>
        public static class ReasonCode
        {
            public const short NoConnection = 8;
            public const short NullPointerPassed = 12;
            public const short ConnectionAttributeError = 40;
            public const short FieldNotResolved = 41;
            public const short NameResolution = 42;
            public const short InvalidDataLength = 43;
            public const short Fata3GLCallInvalidFieldType = 44;
            public const short WhereClauseParsingError = 45;
            public const short NotInWorkingList = 46;
        }

        /// <summary>
        /// This method retrieves the message for a particular error number in the current language.
        /// </summary>
        /// <param name="messageNo"></param>
        /// <returns></returns>
        public string MString(Int16 messageNo)
        {
            string messageOut;
            bool result = m_Strings.TryGetValue(messageNo, out messageOut);
            if (!result)  //Unable to find string information
            {
                // Unknown numbers get this fixed English text instead of an exception.
                messageOut = "Unable to find requested message.";
            }
            return messageOut;
        }

    }

}
