/*
 * SystemParametersInfo flags that save a setting to the user profile and broadcast the change;
 * SENDWININICHANGE uses the same bit as SENDCHANGE.
 */
using System;

namespace Ralsanix.UI.WindowSnap.Platform
{
    [Flags]
    internal enum SPIF
    {
        None = 0,
        UPDATEINIFILE = 0x01,
        SENDCHANGE = 0x02,
        SENDWININICHANGE = 0x02
    }
}
