using System;

namespace Daltavo.VisualStudio.ComponentModel
{
    /// <summary>
    /// The exception that is thrown when a duplicated local name is found in the local view of a partition.
    /// </summary>
	[Serializable]
	public class LocalNameNotUniqueException : Exception
	{
		/// <summary>
		/// Kept so callers can read the conflicting name without parsing the localized message.
		/// </summary>
		private readonly string name;

		/// <summary>
		/// Gets the duplicated local name.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>Creates a new instance of rhe LocalNameNotUniqueException class. </summary>
		/// <param name="name">The duplicated local name.</param>
		public LocalNameNotUniqueException(string name)
			: base(
				string.Format(
					Daltavo.VisualStudio.Localizable.Resources.NameNotUniqueError, name))
		{
			// Uses the same NameNotUniqueError message as the logical-name exception; only the
			// exception type tells the two cases apart.
			this.name = name;
		}
	}
}
