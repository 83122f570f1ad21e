/*
 * SystemParametersInfo action codes that read or write the window-arranging, drag-from-maximize,
 * snap-sizing and dock-moving settings; each SET code is its GET code plus one.
 */
namespace Ralsanix.UI.WindowSnap.Platform
{
    internal enum SPI : uint
    {
        GETWINARRANGING = 0x0082,
        SETWINARRANGING = 0x0083,
        GETDRAGFROMMAXIMIZE = 0x008c,
        SETDRAGFROMMAXIMIZE = 0x008d,
        GETSNAPSIZING = 0x008e,
        SETSNAPSIZING = 0x008f,
        GETDOCKMOVING = 0x0090,
        SETDOCKMOVING = 0x0091
    }
}
