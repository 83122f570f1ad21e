/*
 * Window message identifiers for maximize, activation, position changes, system commands, live
 * sizing and the end of a size or move loop.
 */
namespace Ralsanix.UI.WindowSnap.Platform
{
    internal enum WM
    {
        MAXIMIZE = 0x0024,
        ACTIVATE = 0x0006,
        WINDOWPOSCHANGING = 0x0046,
        WINDOWPOSCHANGED = 0x0047,
        SYSCOMMAND = 0x0112,
        SIZING = 0x0214,
        EXITSIZEMOVE = 0x0232
    }
}
