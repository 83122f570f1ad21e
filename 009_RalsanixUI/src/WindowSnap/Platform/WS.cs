/*
 * Window style bits for a sizing frame, a border, and the minimized or maximized state.
 */
using System;

namespace Ralsanix.UI.WindowSnap.Platform
{
    [Flags]
    internal enum WS : uint
    {
        THICKFRAME = 0x00040000,
        BORDER = 0x00800000,
        MINIMIZE = 0x20000000,
        MAXIMIZE = 0x01000000
    }
}
