/*
 * Mirrors the Win32 MONITORINFO record: the full monitor rectangle, the work-area rectangle and
 * flags, with cbSize holding the struct size.
 */
namespace Ralsanix.UI.WindowSnap.Platform
{
    internal struct MonitorInfo
    {
        public int cbSize;
        public Rect rcMonitor;
        public Rect rcWork;
        public MONITORINFOF dwFlags;
    }
}
