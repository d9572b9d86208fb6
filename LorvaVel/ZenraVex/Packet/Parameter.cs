/*
 * Holds fixed numeric constants for packet building: a requested version number, field lengths,
 * header and data sizes, and packet size limits.
 */
namespace LorvaVel.ZenraVex.Packet
{
    internal abstract class Parameter
    {
        public const int VersionRequested = 11;

        public const int SystemNameLen = 17;
        public const int UserIdLen = 10;
        public const int PasswordLen = 10;
        public const int LongUserIdLen = 32;
        public const int LongPasswordLen = 256;
        public const int TPNameLen = 20;
        public const int AcceptIdLen = 5;
        public const int AlgorithmLen = 12;
        public const int CryptoAlgorithmLen   = 50;
    	public const int HandShakeContentLen = 1024;


        public const int RequestHeaderSize  = 147;
        public const int ResponseHeaderSize = 30;
		public const int ResponseSize = 178;
        public const int LogOnDataSize = 1032;

 		public const int DataHeaderSize = 20 ;	   /*  Size of data header */
 	    /// <summary>
 	    /// The default sits between the minimum of 16 and the maximum of 32767, which is the
 	    /// largest value a 16-bit signed integer holds.
 	    /// </summary>
 	    public const int DefaultMaxPacketSize = 1024;
 	    public const int MinPacketSize = 16;
 	    public const int MaxPacketSize = 32767;
    }
}
