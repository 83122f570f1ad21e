namespace Ralsanix.UI.WindowSnap.Platform
{
    /// <summary>
    /// Win32 RECT.
    /// </summary>
    internal struct Rect
    {
        /// <summary>
        /// Field order must stay Left, Top, Right, Bottom to match the Win32 RECT layout.
        /// </summary>
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
