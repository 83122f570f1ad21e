namespace Ralsanix.Plugins.LoggerTabFeature
{
    /// <summary>
    /// One row of the log list, filled from a standard or an MCU log entry.
    /// </summary>
    public class LoggerEntryItem
    {
        public string RecordId { get; set; }
        public string SequenceId { get; set; }
        public string UtcTime { get; set; }
        public string LoggerType { get; set; }
        public string McuLogLevel { get; set; }
        public string LoggerSubType { get; set; }
        public string Status { get; set; }
        public string ErrorCode { get; set; }
        public int PayloadType { get; set; }
        public string Description { get; set; }
    }
}
