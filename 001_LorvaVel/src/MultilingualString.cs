using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Compression;
using System.Reflection;

namespace LorvaVel
{
	internal class MultilingualString
	{
		public const string LANGUAGE_ENG = "ENG";
		public const string LANGUAGE_FRA = "FRA";
		public const string LANGUAGE_JPN = "JPN";

		private Dictionary<short, string> m_Strings = new Dictionary<short,string>();

		/// <summary>
		/// An unknown language falls back to English, so a resource name is always built.
		/// </summary>
		public MultilingualString(string language)
		{
			Encoding encoding;

			// English and French share code page 1252, while Japanese uses 932.
			if (String.Compare(language, LANGUAGE_ENG, true) == 0)
				encoding = Encoding.GetEncoding(1252); 
			else if (String.Compare(language, LANGUAGE_FRA, true) == 0)
				encoding = Encoding.GetEncoding(1252);
			else if (String.Compare(language, LANGUAGE_JPN, true) == 0)
				encoding = Encoding.GetEncoding(932);
			else
			{
				language = LANGUAGE_ENG;
				encoding = Encoding.GetEncoding(1252);
			}

			// Create the GZipStream and read each string into the dictionary
			string filename = String.Format("MultilingualStrings.x_{0}.txt.gz", language.ToLower());
			Assembly assem = Assembly.GetExecutingAssembly();
			GZipStream inZip = new GZipStream(assem.GetManifestResourceStream(filename), CompressionMode.Decompress);

			// Create a buffer large enough to hold the largest message string we can expect.
			// We assume no string is longer than 4 kilobytes.
			byte[] buffer = new byte[4096];
			short bufferPosition = 0;

			// Read the first character of the first message number
			int nextByte = inZip.ReadByte();

			// A CR or LF where a message number should start ends the table, as does end of
			// stream.
			while (nextByte != -1 && nextByte != 0x0D && nextByte != 0x0A)
			{
				// Get the next message number
				short currentMessageNo = (short)(((nextByte - 0x30)*1000) +
					((inZip.ReadByte() - 0x30)*100) +
					((inZip.ReadByte() - 0x30)*10) +
					((inZip.ReadByte() - 0x30)));
				// Throw away the extra separated character
				inZip.ReadByte();

				// Read the message into the buffer and remember to skip the extra two
				// bytes caused by the CR/LF.
				Array.Clear(buffer, 0, bufferPosition);
				bufferPosition = 0;
				while ((buffer[bufferPosition++] = (byte)inZip.ReadByte()) != 0x0A);
				// Convert the buffer into a string (minus the last two characters which
				// are garbage CR/LF)
				string messageString = encoding.GetString(buffer, 0, bufferPosition - 2);

				// Save the message number and string into the dictionary
				m_Strings.Add(currentMessageNo, messageString);

				// Read the next message number
				nextByte = inZip.ReadByte();
			}
		}

		public string MString(short messageNo)
		{
			string message;
			// A missing number yields a fixed English text instead of an exception.
			bool success = m_Strings.TryGetValue(messageNo, out message);

			if (!success)
				message = "Unable to find requested message.";

			return message;
		}
	}
}
