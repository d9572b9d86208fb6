/*
 * Defines a bare three-byte end-of-session record that carries no fields of its own.
 */
namespace	LorvaVel
{
	internal class XComRecordEndOfSession : XComRecord
	{
		public XComRecordEndOfSession(MultilingualString strings, Logger log)
			: base((byte)0x06, (ushort)3, strings, log)
		{
		}
	}
}
