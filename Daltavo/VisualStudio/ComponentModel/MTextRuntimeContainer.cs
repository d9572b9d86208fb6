using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;

namespace Daltavo.VisualStudio.ComponentModel
{
	/// <summary>
	/// Single entry in a language column.
	/// </summary>
	internal class MTextRuntimeContainer
	{
		private readonly PersistentObject owner;

		private readonly List<Dictionary<string, string>> texts;

		public MTextRuntimeContainer(PersistentObject owner)
		{
			this.owner = owner;
			this.texts = new List<Dictionary<string, string>>();
		}

		/// <summary>
		/// Reading or writing grows the list up to index, so a read alone adds empty rows; a
		/// missing language reads as "".
		/// </summary>
		public string this[int index, string language]
		{
			get
			{
				this.EnsureEntry(index);
				string key = MTextRuntimeContainer.GetKey(language);
				string text;
				if (!texts[index].TryGetValue(key, out text))
				{
					text = "";
				}

				return text;
			}

			set
			{
				this.EnsureEntry(index);
				string key = MTextRuntimeContainer.GetKey(language);
				texts[index][key] = value;
			}
		}

		public string this[string language]
		{
			get
			{
				return this[0, language];
			}

			set
			{
				this[0, language] = value;
			}
		}

		private static string GetKey(string language)
		{
			return language.Trim().ToLowerInvariant();
		}

		#region Serialization

		public override string ToString()
		{
			Schema schema = this.owner.Document.Root;

			// Turn into @lang1@lang2@lang3@lang1@lang2@lang3
			List<string> bits = new List<string>();
			bits.Clear();

			foreach (var entry in texts)
			{
				foreach (Language language in schema.Languages)
				{
					string key = MTextRuntimeContainer.GetKey(language.DaltavoName);
					string text;
					if (!entry.TryGetValue(key, out text))
					{
						text = "";
					}
					// '@' is escaped as "@!". A run of '!' at the start of a text or after an '@' is
					// doubled, so a text beginning with '!' is told apart from an escaped '@'.
					text = Regex.Replace(text, "(@|^)(!*)", m => m.Groups[1].Value.Replace("@", "@!") + m.Groups[2].Value + m.Groups[2].Value);

					bits.Add(text);
				}
			}

			string str = "";
			if (bits.Count > 0)
			{
				str = "@" + String.Join("@", bits.ToArray());
			}

			return str;
		}

		/// <summary>
		/// Reads fields back in schema language order, wrapping to the next row after the last
		/// language; a changed language list shifts texts between languages.
		/// </summary>
		public static MTextRuntimeContainer Parse(string str, PersistentObject owner)
		{
			MTextRuntimeContainer container = new MTextRuntimeContainer(owner);
			string[] bits = null;
			if (str != null && str.Length > 0)
			{
				// Skip the leading separator
				if (str.Length > 1)
				{
					str = str.Substring(1);
				}
				else
				{
					str = "";
				}
				// After an '@', an odd run of '!' is an escaped '@' and an even run a separator; either
				// way the run was doubled. The escaped '@' is hidden behind \x01 before splitting and
				// restored per field, so only bare "@" separates fields.
				str = Regex.Replace(str, "(@|^)(!*)", m => (m.Groups[2].Length % 2 == 1 ? "\x01" : m.Groups[1].Value) + new string('!', m.Groups[2].Length / 2));
				bits = str.Split(new char[] { '@' });
			}

			if (bits != null && bits.Length > 0)
			{
				int rowIndex = 0;
				int langIndex = 0;

				foreach (var bit in bits)
				{
					string key = MTextRuntimeContainer.GetKey(owner.Document.Root.Languages[langIndex++].DaltavoName);
					string value = bit.Replace("\x01", "@");
					// Blank fields are not stored, so they read back as "" and trailing empty rows
					// disappear.
					if (value.Trim().Length > 0)
					{
						container.EnsureEntry(rowIndex);
						container.texts[rowIndex][key] = value;
					}

					if (langIndex >= owner.Document.Root.Languages.Count)
					{
						langIndex = 0;
						rowIndex++;
					}
				}
			}

			return container;
		}

		#endregion

		private void EnsureEntry(int index)
		{
			while (texts.Count <= index)
			{
				texts.Add(new Dictionary<string, string>());
			}
		}
	}
}
