/*
 * Monitor info flag bits; PRIMARY marks the primary display monitor.
 */
namespace Ralsanix.UI.WindowSnap.Platform
{
    internal enum MONITORINFOF : uint
    {
        PRIMARY = 0x00000001
    }
}
