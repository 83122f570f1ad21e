namespace Ralsanix.UI
{
    public class PluginOrder
    {
        /// <summary>
        /// Defaults to zero and accepts any int, including negatives; nothing here checks its
        /// range.
        /// </summary>
        public int Sequence { get; set; }
    }
}
