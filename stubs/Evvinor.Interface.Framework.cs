// Stand-in for the host program's interfaces Evvinor.Interface.Framework: the plugin base, the host
// and the device helper. Plain: properties hold what is set.
namespace Evvinor.Interface.Framework
{
    public enum DeviceServiceEnum
    {
        Music
    }
}
