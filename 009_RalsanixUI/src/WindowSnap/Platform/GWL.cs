/*
 * Offsets passed to the Win32 window-long functions to read or set a window's style or extended
 * style.
 */
namespace Ralsanix.UI.WindowSnap.Platform
{
    internal enum GWL
    {
        STYLE = -16,
        EXSTYLE = -20
    }
}
