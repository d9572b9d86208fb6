using System;

namespace Daltavo.VisualStudio.ComponentModel
{
    /// <summary>
    /// The exception that is thrown when a duplicated logical name is found in the logical view.
    /// </summary>
	[Serializable]
	public class LogicalNameNotUniqueException : Exception
	{
		/// <summary>
		/// Kept so callers can read the conflicting name without parsing the localized message.
		/// </summary>
		private readonly string name;

		/// <summary>
		/// Gets the duplicated logical name.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>Creates a new instance of rhe LogicalNameNotUniqueException class. </summary>
		/// <param name="name">The duplicated logical name.</param>
		public LogicalNameNotUniqueException(string name)
			: base(
				string.Format(
					Daltavo.VisualStudio.Localizable.Resources.NameNotUniqueError, name))
		{
			// The message is formatted from the localized NameNotUniqueError resource, with the
			// name as its first argument.
			this.name = name;
		}
	}
}
