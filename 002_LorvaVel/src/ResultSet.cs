using XCom;

namespace LorvaVel
{
}
