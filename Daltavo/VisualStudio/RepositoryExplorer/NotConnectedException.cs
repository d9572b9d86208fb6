/*
 * Exception carrying the localized no-connection message, raised when connecting fails.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using System;

	public class NotConnectedException : Exception
	{
		public NotConnectedException()
			: base(Localizable.Resources.RepositoryExplorerNoConnection)
		{
		}
	}
}
