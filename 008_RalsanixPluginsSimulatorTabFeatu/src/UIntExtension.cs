namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public static class UIntExtension
    {
        /// <summary>
        /// As IntExtension.ToHexString; withPrefix adds the "0x" prefix.
        /// </summary>
        public static bool ToHexString(this uint value, out string res, bool withPrefix)
        {
            res = null;
            try
            {
                // X4 pads to at least four digits and never cuts, e.g. 0x1F gives "0x001F" and
                // 0x12345 gives "0x12345".
                res = string.Format(withPrefix ? "0x{0:X4}" : "{0:X4}", value);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
