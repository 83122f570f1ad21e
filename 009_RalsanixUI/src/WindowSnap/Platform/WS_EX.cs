/*
 * Extended window style bits for tool windows, raised window edges and sunken client edges.
 */
using System;

namespace Ralsanix.UI.WindowSnap.Platform
{
    [Flags]
    internal enum WS_EX
    {
        TOOLWINDOW = 0x00000080,
        WINDOWEDGE = 0x00000100,
        CLIENTEDGE = 0x00000200
    }
}
