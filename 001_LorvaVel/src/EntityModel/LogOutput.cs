using System.Windows.Forms;

namespace LorvaVel.EntityModel
{
	/// <summary>
	/// Instructs <see cref="Logging"/> to where logged messages are to be redirected
	/// for output.
	/// </summary>
	/// <filterpriority>1</filterpriority>
	public enum LogOutput
	{
		/// <summary><see cref="Logging"/> is switched off and no messages will be logged.</summary>
		None,
		/// <summary>Messages will be sent to the <b>System.Diagnostics.Trace</b> message queue for viewing with a third-party tool such as LogView.</summary>
		Debug,
		/// <summary>Messages are redirected to a text file.</summary>
		File,
		/// <summary>Messages are directed to a Windows form and displayed on the user desktop.</summary>
		Desktop
	}

}
