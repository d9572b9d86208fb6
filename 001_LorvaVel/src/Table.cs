/*
 * Table adds nothing to File and passes all seven constructor arguments straight to it.
 */
namespace LorvaVel
{
	internal class Table : File
	{
		internal Table(string name, string identifier, string physicalFileName, string physicalFileIdentifier, Session session, MultilingualString strings, Logger log) : base(name, identifier, physicalFileName, physicalFileIdentifier, session, strings, log)
		{
		}
	}
}
