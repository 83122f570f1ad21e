using System.Collections.Generic;
using Newtonsoft.Json;
using Ralsanix.Common;
using Ralsanix.Common.SimuResource;
using Ralsanix.Interfaces;
using Xunit;
using EipIdentification = Ralsanix.Common.SimuResource.EthernetIP.NetworkIdentification;
using EipFeature = Ralsanix.Common.SimuResource.EthernetIP.EthernetIPConfigFeature;
using EipMapping = Ralsanix.Common.SimuResource.EthernetIP.EthernetIPPacketMapping;
using EipTransmit = Ralsanix.Common.SimuResource.EthernetIP.TransmitPacket;
using PnIdentification = Ralsanix.Common.SimuResource.Profinet.NetworkIdentification;
using Emergency = Ralsanix.Common.SimuResource.CANOpen.Emergency;
using EmergencyConsumerItem = Ralsanix.Common.SimuResource.CANOpen.EmergencyConsumerItem;
using Ralsanix.Common.SimuResource.J1939;

namespace Ralsanix.Tests
{
    /// <summary>
    /// Simulator (008) data kept in Common: the encrypted project file and the fieldbus records.
    /// The views, SimuGeneralMethods and the record builders that map variables (ByteBit) load WPF,
    /// so the project file is written here the way Save writes it, with the app's type handling.
    /// </summary>
    public class SimulatorTests
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        [Fact]
        public void ProjectFileRoundTripsThroughEncryption()
        {
            var feature = new EipFeature("EtherNet/IP");
            feature.NetworkIdentification = new EipIdentification("Network Identification", feature) { VendorID = "0001", DeviceType = "002B", ProductCode = "0001", SerialNumber = "7", ProductName = "XB" };
            var mapping = new EipMapping("Packet Mapping", feature);
            mapping.AddPacket(new EipTransmit("Transmit Packet", mapping) { PacketLength = new KeyValuePair<byte, string>(4, "64 Byte"), CrcCalculation = true });
            feature.EthernetIPPacketMapping = mapping;

            var project = new ProjectFileJson
            {
                ProjectHeaderData = new ProjectHeaderData { ProjectName = "P1", DeviceType = "XBMCU_ETHERNET_IP" },
                PlatformParams = new SeldelinPlatformParameters(),
                SimuVariables = new List<VariableEntry> { new VariableEntry { Source = "SPEED", Type = VarDataType.UINT, Class = VarClass.uservariable, LocalIndex = 2 } },
                SimuSettings = new Settings { CycleTime = 50 },
                FieldBus = new FieldBus { EthernetIPConfigFeatures = new List<EipFeature> { feature } },
                SimuHexData = ":00000001FF"
            };

            string json = JsonConvert.SerializeObject(project, Formatting.Indented, Settings);
            string file = EncoderDecoder.EncryptPlainTextToCipherText(json);
            var loaded = JsonConvert.DeserializeObject<ProjectFileJson>(EncoderDecoder.DecryptCipherTextToPlainText(file), Settings);

            Assert.Equal(json, JsonConvert.SerializeObject(loaded, Formatting.Indented, Settings));
            var packet = Assert.IsType<EipTransmit>(Assert.Single(loaded.FieldBus.EthernetIPConfigFeatures[0].EthernetIPPacketMapping.Packets));
            Assert.Equal(4, packet.PacketLength.Key);
            Assert.Equal(VarDataType.UINT, loaded.SimuVariables[0].Type);
            Assert.Equal(2, loaded.FieldBus.EthernetIPConfigFeatures[0].FeatureItems.Count);
        }

        [Fact]
        public void EthernetIPIdentificationRecordIsLittleEndianAndEven()
        {
            var record = new EipIdentification("Network Identification", null) { VendorID = "1A", DeviceType = "002B", ProductCode = "0100", SerialNumber = "258", ProductName = "XB" }.GetRecordStructure();

            // 1A 00 | 2B 00 | 00 01 | 02 01 00 00 | 'X' 'B' 00 | pad to an even length
            Assert.Equal(new byte[] { 0x1A, 0, 0x2B, 0, 0, 1, 2, 1, 0, 0, (byte)'X', (byte)'B', 0, 0 }, record);
        }

        [Theory]
        [InlineData("XYZ", "0001", "1")]
        [InlineData("0001", "0001", "-1")]
        public void EthernetIPIdentificationRecordIsNullOnBadField(string vendorId, string productCode, string serial)
        {
            Assert.Null(new EipIdentification("N", null) { VendorID = vendorId, DeviceType = "0001", ProductCode = productCode, SerialNumber = serial }.GetRecordStructure());
        }

        [Fact]
        public void ProfinetIdentificationRecordTerminatesStrings()
        {
            var record = new PnIdentification("Network Identification", null) { VendorID = "002A", DeviceID = "0001", VendorName = "R", ProductName = "", OrderCode = "O" }.GetRecordStructure();

            // 2A 00 | 01 00 | 'R' 00 | empty name 00 | 'O' 00 | odd total 9 gets one pad byte
            Assert.Equal(new byte[] { 0x2A, 0, 1, 0, (byte)'R', 0, 0, (byte)'O', 0, 0 }, record);
        }

        [Fact]
        public void J1939CopyHangsItsPgnsUnderItself()
        {
            var feature = new J1939Feature("CAN1");
            feature.TransmitPGNs = new TransmitPGNs("Transmit", feature);
            feature.ReceivePGNs = new ReceivePGNs("Receive", feature);
            feature.TransmitPGNs.PGNs.Add(new TransmitPGN("PGN", feature.TransmitPGNs) { SPNs = new List<SPN>() });

            // AddPGN and the record builder read the device description through these links
            var copy = (J1939Feature)feature.Clone();
            Assert.Same(copy, copy.TransmitPGNs.Parent);
            Assert.Same(copy, copy.ReceivePGNs.Parent);
            Assert.Same(copy.TransmitPGNs, ((TransmitPGN)copy.TransmitPGNs.PGNs[0]).Parent);
        }

        [Fact]
        public void EmergencyConsumerEntriesUseTheConsumersIdentifiers()
        {
            var emergency = new Emergency("EMCY", null)
            {
                CANID = "0x85", InhibitTime = "0", ProducerEnabled = true, ConsumerEnabled = true,
                ConsumerItems = new List<EmergencyConsumerItem> { new EmergencyConsumerItem { CANID = "0x81" }, new EmergencyConsumerItem { CANID = "0x82", Option29bit = true } }
            };

            var consumers = emergency.GetODEntries()[0x1028].SubEntries;
            Assert.Equal(0x81u, consumers[1].DefaultValue);
            Assert.Equal(0x82u + (1u << 29), consumers[2].DefaultValue);
        }
    }
}
