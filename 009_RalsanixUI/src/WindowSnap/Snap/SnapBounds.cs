/*
 * Bit flags naming which edges a window is snapped to; they combine, so Left | Top is 5.
 */
using System;

namespace Ralsanix.UI.WindowSnap.Snap
{
    [Flags]
    internal enum SnapBounds
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8
    }
}
