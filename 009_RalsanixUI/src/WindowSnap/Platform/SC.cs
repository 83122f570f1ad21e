/*
 * System-command codes carried by WM_SYSCOMMAND to begin sizing or moving a window.
 */
using System;

namespace Ralsanix.UI.WindowSnap.Platform
{
    [Flags]
    internal enum SC
    {
        SIZE = 0xF000,
        MOVE = 0xf010
    }
}
