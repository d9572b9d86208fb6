
/*
 * Defines Table as a File subclass that passes every constructor argument unchanged to its base.
 */
namespace LorvaVel
{
	public class Table : File
	{
		/// <summary>
		/// Internal, so only code in this assembly can create a Table.
		/// </summary>
		internal Table(string name, string identifier, string physicalFileName, string physicalFileIdentifier, Session session, MultilingualString strings, Logger log) : 
				base(name,identifier,physicalFileName,physicalFileIdentifier,session,strings,log)
		{ 
		}
	}
}
