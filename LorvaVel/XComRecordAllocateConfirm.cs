/*
 * Declares a record of type 0x19 with size 3 that adds no fields or methods, so all its behaviour
 * comes from XComRecord.
 */
namespace LorvaVel
{	
	/// <summary>
	/// Summary description for XComRecordAllocateConfirm.
	/// </summary>
	class XComRecordAllocateConfirm : XComRecord
	{        
        public XComRecordAllocateConfirm( MultilingualString strings, Logger log )
            :
            base( (byte) 0x19, 3, strings, log )
        {
        }
    }
}
