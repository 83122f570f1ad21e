using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using Ralsanix.Common;
using Xunit;

namespace Ralsanix.Tests
{
    /// <summary>
    /// Logger (006): the record decoders behind download and offline decode, and the texts the
    /// view's General/Relay/Error/Developer filters compare the decoded entries with.
    /// </summary>
    public class LoggerTests
    {
        /// <summary>
        /// Layout: UTC seconds as little-endian uint32 at 0, type, subtype, status and payload at 4
        /// to 7, code at 8, ASCII text from 12. Text that does not fit makes CopyTo throw.
        /// </summary>
        private static byte[] LogRecord(uint utc, byte type, byte subType, byte status, byte payload, uint code, string text)
        {
            byte[] r = new byte[LogGeneralMethods.LOG_RECORD_SIZE];
            BinaryPrimitives.WriteUInt32LittleEndian(r, utc);
            r[4] = type; r[5] = subType; r[6] = status; r[7] = payload;
            BinaryPrimitives.WriteUInt32LittleEndian(r.AsSpan(8), code);
            Encoding.ASCII.GetBytes(text).CopyTo(r, 12);
            return r;
        }

        /// <summary>
        /// Layout: id at 0, sequence at 4, UTC milliseconds as int64 at 8, type at 16, level at 17,
        /// bytes 18 and 19 left zero, message id at 20, ASCII text from 24.
        /// </summary>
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

        [Fact]
        public void StandardLogRecordsDecodeAcrossChunks()
        {
            // Two records back to back, so the chunk boundary below falls inside the second.
            byte[] file = LogRecord(1700000000, 0, 1, 1, 0x0B, 0x1234, "Relay K1 on")
                .Concat(LogRecord(1700000060, 2, 3, 0, 0, 0xA0010002, "Over voltage")).ToArray();
            byte[] carry = null;
            // Chunks cut inside the second record, as DecryptLogs reads a file in fixed blocks.
            var first = LogGeneralMethods.FillLogEntries(file[..40], ref carry);
            // The same carry is passed on, so the bytes left over from the first chunk join the
            // second.
            var second = LogGeneralMethods.FillLogEntries(file[40..], ref carry);

            Assert.Single(first);
            Assert.Single(second);
            // The test expects carry to end empty, not null, once every byte is decoded.
            Assert.Empty(carry);
            var relay = first[0];
            Assert.Equal("2023-11-14 22:13:20", relay.UtcTime);
            // The code 0x1234 comes back padded to eight hex digits, while PayloadType stays
            // numeric.
            Assert.Equal(("Event", "Main Relay Function", "On", 0x0B, "0x00001234", "Relay K1 on"),
                (relay.LoggerType, relay.LoggerSubType, relay.Status, relay.PayloadType, relay.ErrorCode, relay.Description));
            Assert.Equal(("Critical", "Critical 1", "0xA0010002", "Over voltage"),
                (second[0].LoggerType, second[0].LoggerSubType, second[0].ErrorCode, second[0].Description));
        }

        [Fact]
        public void McuLogRecordsDecodeAndKeepAnIncompleteTail()
        {
            byte[] data = McuRecord(7, 42, 1700000000123, 2, 0, 0x1501001C, "Main relay")
                .Concat(new byte[10]).ToArray();
            byte[] carry = null;
            var entries = LogGeneralMethods.FillMcuLogEntries(data, ref carry);

            var e = Assert.Single(entries);
            // Milliseconds survive decoding: ...123 shows as ".123". Type 2 decodes to "Critical"
            // and level 0 to "NA".
            Assert.Equal(("7", "42", "2023-11-14 22:13:20.123", "Critical", "NA"), (e.RecordId, e.SequenceId, e.Timestamp, e.Type, e.Level));
            // The relay filter compares MessageId.Substring(2, 8) with the relay codes.
            Assert.Equal("1501001C", e.MessageId.Substring(2, 8));
            // The incomplete tail is kept whole for the next chunk.
            Assert.Equal(10, carry.Length);
        }

        // The view's filters compare decoded texts with these LoggerResource values (keys built
        // from LogType/LogLevel/LoggerFilterType names); a mismatch empties every filtered list.
        [Theory]
        [InlineData("Critical", "Critical")]
        [InlineData("NA", "NA")]
        [InlineData("STR_CRITICAL_3", "Critical 3")]
        [InlineData("STR_LOG_MAIN_RELAY_FUNC", "Main Relay Function")]
        public void FilterTextsMatchDecodedTexts(string key, string decoded)
        {
            // The text must come from the decoder's own lists as well as equal the resource value.
            Assert.Contains(decoded, LogGeneralMethods.LogTypes.Concat(LogGeneralMethods.LogSubTypes)
                .Concat(LogGeneralMethods.McuLogTypes).Concat(LogGeneralMethods.McuLogLevels));
            Assert.Equal(decoded, LoggerResource(key));
        }

        // InputDialog shows its password box only when the question equals CommonResources' text.
        [Fact]
        public void PasswordPromptMatchesCommonResources()
        {
            // The base name must match the embedded resource name; otherwise GetString throws
            // MissingManifestResourceException.
            var common = new ResourceManager("Ralsanix.Common.Resources.CommonResources", typeof(LogGeneralMethods).Assembly);
            Assert.Equal(common.GetString("LBL_PASSWORD"), LoggerResource("LBL_PASSWORD"));
        }

        /// <summary>
        /// CallerFilePath is the path of this source file at compile time, so the .resx is read
        /// from the source tree, not from the build output.
        /// </summary>
        private static string LoggerResource(string key, [CallerFilePath] string here = "")
        {
            var resx = XDocument.Load(Path.Combine(Path.GetDirectoryName(here), "../../006_RalsanixPluginsLoggerTabFeature/src/Resources/LoggerResource.resx"));
            // Single throws when the key is missing or appears twice.
            return resx.Root.Elements("data").Single(d => (string)d.Attribute("name") == key).Element("value").Value;
        }
    }
}
