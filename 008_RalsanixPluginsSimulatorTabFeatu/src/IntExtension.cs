/*
 * Formats an int as "0x" plus at least four uppercase hex digits, giving the text through an out
 * parameter and success as the return value.
 */
namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public static class IntExtension
    {
        public static bool ToHexString(this int value, out string res)
        {
            res = null;
            try
            {
                // For example, 255 gives "0x00FF" and 70000 gives "0x11170", since X4 only sets a
                // minimum width.
                res = string.Format("0x{0:X4}", value);
                return true;
            }
            catch
            {
                return false;
            }
            
             
        }
    }
}
