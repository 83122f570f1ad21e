using Ralsanix.Interfaces;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace Ralsanix.Common
{
    /// <summary>
    /// Logs downloaded from the device, kept until the device is reset or its logs are erased.
    /// </summary>
    public static class LogGeneralMethods
    {
        public static List<LoggerEntry> AllLogs = new List<LoggerEntry>();
        public static List<LoggerEntry> StandardIrLogs = new List<LoggerEntry>();
        public static List<LoggerEntry> ExportLogs = new List<LoggerEntry>();
        public static List<McuLoggerEntry> AllMcuLogs = new List<McuLoggerEntry>();
        public static List<McuLoggerEntry> XbCbMcuLogs = new List<McuLoggerEntry>();
        public static List<McuLoggerEntry> ExportMcuLogs = new List<McuLoggerEntry>();
        public static LoggerData ExistingMemory;
        public static int LogSequence = 0;
        public static double zoomLog = 0;

        /// <summary>
        /// Standard log record, 32 bytes: UTC seconds (uint32 LE), type, sub-type, status, payload
        /// type, error code (uint32 LE), description (20 bytes ASCII, zero padded).
        /// </summary>
        public const int LOG_RECORD_SIZE = 32;
        /// <summary>
        /// MCU log record, 48 bytes: record id, sequence id (uint32 LE), UTC milliseconds (int64 LE),
        /// type, level, 2 reserved, message id (uint32 LE), description (24 bytes ASCII, zero padded).
        /// </summary>
        public const int MCU_LOG_RECORD_SIZE = 48;
        // Texts of the coded bytes; the logger view filters on "Critical", "NA", "Critical 3" and
        // "Main Relay Function".
        public static readonly string[] LogTypes = { "Event", "Warning", "Critical" };
        public static readonly string[] LogSubTypes = { "Power", "Main Relay Function", "Switch", "Critical 1", "Critical 2", "Critical 3" };
        public static readonly string[] LogStatus = { "Off", "On" };
        public static readonly string[] McuLogTypes = { "Info", "Warning", "Critical" };
        public static readonly string[] McuLogLevels = { "NA", "Low", "Medium", "High" };

        /// <summary>
        /// Decodes the whole standard records of carry + chunk; the bytes of an incomplete last
        /// record are returned in carry for the next chunk.
        /// </summary>
        public static List<LoggerEntry> FillLogEntries(byte[] chunk, ref byte[] carry)
        {
            List<LoggerEntry> entries = new List<LoggerEntry>();
            byte[] data = Join(ref carry, chunk, LOG_RECORD_SIZE);
            for (int i = 0; i + LOG_RECORD_SIZE <= data.Length; i += LOG_RECORD_SIZE)
            {
                ReadOnlySpan<byte> r = data.AsSpan(i, LOG_RECORD_SIZE);
                entries.Add(new LoggerEntry
                {
                    UtcTime = DateTimeOffset.FromUnixTimeSeconds(BinaryPrimitives.ReadUInt32LittleEndian(r)).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    LoggerType = Text(LogTypes, r[4]),
                    LoggerSubType = Text(LogSubTypes, r[5]),
                    Status = Text(LogStatus, r[6]),
                    PayloadType = r[7],
                    ErrorCode = "0x" + BinaryPrimitives.ReadUInt32LittleEndian(r.Slice(8)).ToString("X8"),
                    Description = Encoding.ASCII.GetString(r.Slice(12, 20)).TrimEnd('\0')
                });
            }
            return entries;
        }

        public static List<McuLoggerEntry> FillMcuLogEntries(byte[] chunk, ref byte[] carry)
        {
            List<McuLoggerEntry> entries = new List<McuLoggerEntry>();
            byte[] data = Join(ref carry, chunk, MCU_LOG_RECORD_SIZE);
            for (int i = 0; i + MCU_LOG_RECORD_SIZE <= data.Length; i += MCU_LOG_RECORD_SIZE)
            {
                ReadOnlySpan<byte> r = data.AsSpan(i, MCU_LOG_RECORD_SIZE);
                entries.Add(new McuLoggerEntry
                {
                    RecordId = BinaryPrimitives.ReadUInt32LittleEndian(r).ToString(),
                    SequenceId = BinaryPrimitives.ReadUInt32LittleEndian(r.Slice(4)).ToString(),
                    Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(BinaryPrimitives.ReadInt64LittleEndian(r.Slice(8))).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    Type = Text(McuLogTypes, r[16]),
                    Level = Text(McuLogLevels, r[17]),
                    MessageId = "0x" + BinaryPrimitives.ReadUInt32LittleEndian(r.Slice(20)).ToString("X8"),
                    Description = Encoding.ASCII.GetString(r.Slice(24, 24)).TrimEnd('\0')
                });
            }
            return entries;
        }

        /// <summary>
        /// Prepends the carried bytes to the chunk and keeps the incomplete tail as the new carry.
        /// </summary>
        private static byte[] Join(ref byte[] carry, byte[] chunk, int recordSize)
        {
            byte[] data = carry == null ? chunk : [.. carry, .. chunk];
            int whole = data.Length - data.Length % recordSize;
            carry = data[whole..];
            return data;
        }

        private static string Text(string[] texts, byte code)
        {
            return code < texts.Length ? texts[code] : code.ToString();
        }

        /// <summary>
        /// Clears the cached logs and memory state, so the next view or export downloads again.
        /// </summary>
        public static void ResetLogs()
        {
            AllLogs.Clear();
            StandardIrLogs.Clear();
            ExportLogs.Clear();
            AllMcuLogs.Clear();
            XbCbMcuLogs.Clear();
            ExportMcuLogs.Clear();
            ExistingMemory = null;
            LogSequence = 0;
        }
    }
}
