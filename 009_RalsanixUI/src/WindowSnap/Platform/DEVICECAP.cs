namespace Ralsanix.UI.WindowSnap.Platform
{
    internal enum DEVICECAP
    {
        /// <summary>
        /// Index values for GetDeviceCaps, used to read the display DPI.
        /// </summary>
        LOGPIXELSX = 88,  /* Logical pixels/inch in X				*/
        LOGPIXELSY = 90  /* Logical pixels/inch in Y				*/
    }
}
