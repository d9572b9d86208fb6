using System;

namespace Daltavo.VisualStudio.ComponentModel
{
	/// <summary>
	/// This exception signals that the value of the property is incorrect, so doesn't apply to the current situation.
	/// It can provide some info in the message as to what would be better, how the value should change (don't forget, message is localised).
	/// </summary>
	internal class InvalidPropertyValueException : Exception {
		public InvalidPropertyValueException(string message) : base(message) {}
	}
}
