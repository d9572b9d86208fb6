/*
 * Enumerates connection kinds as 16-bit codes spaced 0x10 apart, from ClientToOS400 at zero to
 * ComPort at 0x80.
 */
namespace LorvaVel
{
  internal enum ConnectionType : short
  {
    ClientToOS400 = 0x0000,
    ClientToOther = 0x0010,
    ServerForLServer = 0x0020,
    ServerForXServer = 0x0030,
    ClientToVL400 = 0x0040,
    ClientToUnknown = 0x0050,
    ClientToWindows = 0x0060,
    ClientToLinux = 0x0070,
    ComPort = 0x0080
  }
}
