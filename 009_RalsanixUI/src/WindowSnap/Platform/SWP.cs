/*
 * SetWindowPos flags that keep a window's size, position or z-order, or apply frame changes.
 */
using System;

namespace Ralsanix.UI.WindowSnap.Platform
{
    [Flags]
    internal enum SWP : uint
    {
        NOSIZE = 0x0001,
        NOMOVE = 0x0002,
        NOZORDER = 0x0004,
        FRAMECHANGED = 0x0020
    }
}
