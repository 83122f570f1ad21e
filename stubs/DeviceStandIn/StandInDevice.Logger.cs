// Stand-in for the logger service of the Bluetooth LE device: its SD-card log memory (standard
// and MCU records in the byte layout LogGeneralMethods decodes), its switch totalizer and its
// logger password.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralsanix.Common;
using Ralsanix.Interfaces;

namespace Ralsanix.DeviceStandIn
{
    public partial class StandInDevice : ILoggerDevice
    {
        /// <summary>
        /// Password for erasing and for the error and developer logs (the password box takes digits only).
        /// </summary>
        public const string LoggerPassword = "1234";

        private const int LoggerMemoryKb = 4096;

        private byte[] logMemory = Concat(
            LogRecord(1765000000, 0, 0, 1, 0x00, 0x00000001, "Power on"),
            LogRecord(1765000060, 0, 1, 1, 0x0B, 0x00000B01, "Main relay on"),
            LogRecord(1765000120, 1, 2, 1, 0x01, 0x00000201, "Switch held"),
            LogRecord(1765000180, 2, 3, 1, 0x00, 0xA0010002, "Over voltage"),
            LogRecord(1765000240, 2, 5, 1, 0x00, 0xA0030001, "Low battery"),
            LogRecord(1765000300, 0, 1, 0, 0x0B, 0x00000B02, "Main relay off"));

        private byte[] mcuLogMemory = Concat(
            McuRecord(1, 1, 1765000000000, 0, 1, 0x15010001, "Power on"),
            McuRecord(2, 2, 1765000060000, 0, 2, 0x1501001C, "Main relay on"),
            McuRecord(3, 3, 1765000120500, 2, 3, 0xA0010002, "Over voltage"),
            McuRecord(4, 4, 1765000180250, 1, 0, 0x7F000001, "Stack usage 80 %"),
            McuRecord(5, 5, 1765000240000, 0, 2, 0x1501001D, "Main relay off"));

        private readonly int[] switchCounters = { 1520, 988, 310, 42 };

        /// <summary>
        /// True while the memory holds logs not yet downloaded in full.
        /// </summary>
        private bool logsUpdated = true;

        public LoggerData GetLoggerData(int deviceId, int commandId, out string strMessage)
        {
            strMessage = SUCCESS;
            int used = (logMemory.Length + mcuLogMemory.Length + 1023) / 1024;
            return new LoggerData { TotalSize = LoggerMemoryKb, UsedSize = used, FreeSize = LoggerMemoryKb - used, IsBytes = false, IsNewFw = true, IsSdCard = true, IsUpdate = logsUpdated };
        }

        public List<TotalizerData> GetTotalizerData(int deviceId, int commandId, out DeviceType deviceType, out string strMessage)
        {
            deviceType = DeviceType.NONE;
            strMessage = SUCCESS;
            return switchCounters.Select((count, i) => new TotalizerData { SwitchNo = (i + 1).ToString(), CounterValue = count.ToString() }).ToList();
        }

        public bool VerifyPassword(int deviceId, int commandId, string password, out string strMessage)
        {
            bool valid = password == LoggerPassword;
            strMessage = valid ? SUCCESS : "Invalid password";
            return valid;
        }

        public bool EraseStats(int deviceId, int commandId, string password, out string strMessage)
        {
            if (!VerifyPassword(deviceId, commandId, password, out strMessage))
            {
                return false;
            }
            Array.Clear(switchCounters);
            return true;
        }

        public bool EraseLogs(int deviceId, int commandId, string password, out string strMessage)
        {
            if (!VerifyPassword(deviceId, commandId, password, out strMessage))
            {
                return false;
            }
            logMemory = new byte[0];
            mcuLogMemory = new byte[0];
            logsUpdated = true;
            return true;
        }

        public List<McuLoggerEntry> GetMcuLogs(int deviceId, byte commandId, string password, string count, out string strMessage)
        {
            byte[] data = ReadLogs(mcuLogMemory, LogGeneralMethods.MCU_LOG_RECORD_SIZE, commandId, password, count, out strMessage);
            byte[] carry = null;
            return data == null ? null : LogGeneralMethods.FillMcuLogEntries(data, ref carry);
        }

        public List<LoggerEntry> GetStandardIrLogs(int deviceId, byte commandId, string password, string count, out string strMessage)
        {
            byte[] data = ReadLogs(logMemory, LogGeneralMethods.LOG_RECORD_SIZE, commandId, password, count, out strMessage);
            byte[] carry = null;
            return data == null ? null : LogGeneralMethods.FillLogEntries(data, ref carry);
        }

        /// <summary>
        /// Command 0x05 (error logs) needs the password, and a password given is checked. count is
        /// the percentage of the newest records sent (1 to 100).
        /// </summary>
        private byte[] ReadLogs(byte[] memory, int recordSize, byte commandId, string password, string count, out string strMessage)
        {
            if ((commandId == 0x05 || !string.IsNullOrEmpty(password)) && !VerifyPassword(1, commandId, password, out strMessage))
            {
                return null;
            }
            int records = memory.Length / recordSize;
            int percent = int.TryParse(count, out int value) && value > 0 && value < 100 ? value : 100;
            int sent = (records * percent + 99) / 100;
            logsUpdated &= percent < 100;
            strMessage = SUCCESS;
            return memory[((records - sent) * recordSize)..];
        }

        private static byte[] LogRecord(uint utc, byte type, byte subType, byte status, byte payload, uint code, string text)
        {
            byte[] r = new byte[LogGeneralMethods.LOG_RECORD_SIZE];
            BinaryPrimitives.WriteUInt32LittleEndian(r, utc);
            r[4] = type; r[5] = subType; r[6] = status; r[7] = payload;
            BinaryPrimitives.WriteUInt32LittleEndian(r.AsSpan(8), code);
            Encoding.ASCII.GetBytes(text).CopyTo(r, 12);
            return r;
        }

        private static byte[] McuRecord(uint id, uint seq, long utcMs, byte type, byte level, uint msgId, string text)
        {
            byte[] r = new byte[LogGeneralMethods.MCU_LOG_RECORD_SIZE];
            BinaryPrimitives.WriteUInt32LittleEndian(r, id);
            BinaryPrimitives.WriteUInt32LittleEndian(r.AsSpan(4), seq);
            BinaryPrimitives.WriteInt64LittleEndian(r.AsSpan(8), utcMs);
            r[16] = type; r[17] = level;
            BinaryPrimitives.WriteUInt32LittleEndian(r.AsSpan(20), msgId);
            Encoding.ASCII.GetBytes(text).CopyTo(r, 24);
            return r;
        }

        private static byte[] Concat(params byte[][] records)
        {
            return records.SelectMany(r => r).ToArray();
        }
    }
}
