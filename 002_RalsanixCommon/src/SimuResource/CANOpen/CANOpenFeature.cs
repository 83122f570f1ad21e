/*
 * Models a CANopen device configuration and turns it into one binary record. The configuration is
 * made of a device description, communication objects, transmit and receive PDOs and SRDOs.
 * Assigning each part through its property also appends it to FeatureItems, which then drives
 * parent and ShowPage wiring and the variable-mapping pass. FillRecordStructure maps bound
 * variables into application object dictionary entries, collects the communication entries, and
 * writes each group as an entry list in VAR, ARRAY or RECORD layout plus a string catalog. The
 * record starts with id 0xC100 and a CRC-32 over the sections that follow it, and all multi-byte
 * fields use BitConverter's machine byte order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Ralsanix.Common.SimuResource.CANOpen
{
    public class CANOpenFeature : CANOpenFeatureItem
    {
        /// <summary>
        /// Field for DeviceDescription 
        /// </summary>
        private DeviceDescription mDeviceDescription;
        /// <summary>
        /// Kept out of JSON; the typed part properties carry the data instead, and setting them
        /// through their setters puts each part back into this collection.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<ICANOpenFeatureItem> FeatureItems { get; set; }

        /// <summary>
        /// Gets and Sets the DeviceDescription which is reponsilble for holding information about DeviceDescription like Vendor Id, Vendor Name, Product Name, Product Version, Baud Rate, Node Id etc
        /// </summary>
        public DeviceDescription DeviceDescription
        {
            get => mDeviceDescription;
            set
            {
                // Assigning the same instance again returns here, so the part is not appended to
                // FeatureItems twice and no change notification is raised.
                if (value == mDeviceDescription)
                    return;
                mDeviceDescription = value;
                // FeatureItems must already exist when this runs. The constructor creates it, and
                // object initializers run after the constructor, so both construction and Clone
                // satisfy this.
                FeatureItems.Add(value);
                NotifyPropertyChange(nameof(DeviceDescription));
            }
        }

        /// <summary>
        /// Field for CommunicationObjects 
        /// </summary>
        private CommunicationObjects mCommunicationObjects;
        /// <summary>
        /// Gets and Sets the CommunicationObjects which is responsible for holding services and managers like Heartbeat, Emergency, PDO Services, SDO Service, Network Management
        /// </summary>
        public CommunicationObjects CommunicationObjects
        {
            get => mCommunicationObjects;
            set
            {
                if (value == mCommunicationObjects)
                    return;
                mCommunicationObjects = value;
                FeatureItems.Add(value);
                NotifyPropertyChange(nameof(CommunicationObjects));
            }
        }

        /// <summary>
        /// Field for TransmitPDOS 
        /// </summary>
        private TransmitPDOs mTransmitPDOs;
        /// <summary>
        /// Gets and Sets the TransmitPDOs which holds the transmit PDO objects
        /// </summary>
        public TransmitPDOs TransmitPDOs
        {
            get => mTransmitPDOs;
            set
            {
                if (value == mTransmitPDOs)
                    return;
                mTransmitPDOs = value;
                FeatureItems.Add(value);
                NotifyPropertyChange(nameof(TransmitPDOs));
            }
        }

        /// <summary>
        /// Field for ReceivePDOS 
        /// </summary>
        private ReceivePDOs mReceivePDOs;
        /// <summary>
        /// Gets and Sets the ReceivePDOs which holds the receive PDO objects
        /// </summary>
        public ReceivePDOs ReceivePDOs
        {
            get => mReceivePDOs;
            set
            {
                if (value == mReceivePDOs)
                    return;
                mReceivePDOs = value;
                // The order of FeatureItems follows the order in which parts are assigned.
                // ProcessMappings walks FeatureItems in that order, so it decides which variables
                // get the lower mapping positions.
                FeatureItems.Add(value);
                NotifyPropertyChange(nameof(ReceivePDOs));
            }
        }

        /// <summary>
        /// Field for SRDOs 
        /// </summary>
        private SRDOs mSRDOs;
        /// <summary>
        /// Gets and Sets the SRDOs which holds the SRDO objects
        /// </summary>
        public SRDOs SRDOs
        {
            get => mSRDOs;
            set
            {
                if (value == mSRDOs)
                    return;
                mSRDOs = value;
                FeatureItems.Add(value);
                NotifyPropertyChange(nameof(SRDOs));
            }
        }

        /// <summary>
        /// Output buffer of FillRecordStructure, which clears and rebuilds it on each call; it
        /// stays empty if building fails.
        /// </summary>
        public List<byte> RecordBytes = new List<byte>();

        /// <summary>
        /// Starts with an empty FeatureItems; the parts are added later through their property
        /// setters.
        /// </summary>
        public CANOpenFeature(string name)
        {
            Name = name;
            FeatureItems = new ObservableCollection<ICANOpenFeatureItem>();
        }

        /// <summary>
        /// The record buffer is copied into a new list so the clone and the original do not share
        /// it. The as T cast yields null when T is not compatible with CANOpenFeature.
        /// </summary>
        public override T Clone<T>()
        {
            // Each part is cloned through its own Clone, and an unset part stays null instead of
            // throwing.
            var deviceDescription = DeviceDescription?.Clone<DeviceDescription>();
            var communicationObjects = CommunicationObjects?.Clone<CommunicationObjects>();
            var transmitPd_os = TransmitPDOs?.Clone<TransmitPDOs>();
            var receivePd_os = ReceivePDOs?.Clone<ReceivePDOs>();
            var srd_os = SRDOs?.Clone<SRDOs>();
            // The setters already add each clone to the constructor's FeatureItems, and that
            // collection is then replaced by a fresh one with the clones that are set.
            return new CANOpenFeature(Name) {
                DeviceDescription = deviceDescription, CommunicationObjects = communicationObjects,
                TransmitPDOs = transmitPd_os, ReceivePDOs = receivePd_os, SRDOs = srd_os,
                FeatureItems = new ObservableCollection<ICANOpenFeatureItem>(new ICANOpenFeatureItem[] {
                    deviceDescription, communicationObjects, transmitPd_os, receivePd_os, srd_os
                }.Where(item => item != null)),
                RecordBytes = new List<byte>(RecordBytes)
            } as T;
        }

        /// <summary>
        /// Subscribes the handler on this feature and on each part already in FeatureItems, sets
        /// each part's Parent, and passes the handler down so the part can initialize its own
        /// children. Adding a null delegate leaves an event unchanged.
        /// </summary>
        public override void OnFeatureInitialization(DataUI showPageHandler = null)
        {
            ShowPage += showPageHandler;
            foreach (var featureItem in FeatureItems)
            {
                // Parent is set here, not in the property setters, so parts only know their owner
                // after initialization has run.
                featureItem.Parent = this;
                featureItem.ShowPage += showPageHandler;
                featureItem.OnFeatureInitialization(showPageHandler);
            }
        }

        /// <summary>
        /// Mirror of OnFeatureInitialization; only removes the subscription when given the same
        /// handler instance that was added.
        /// </summary>
        public override void OnFeatureClosing(DataUI showPageHandler = null)
        {
            ShowPage -= showPageHandler;
            foreach (var featureItem in FeatureItems)
            {
                featureItem.ShowPage -= showPageHandler;
                featureItem.OnFeatureClosing(showPageHandler);
            }
        }

        // ODEntries for communication objects (Heartbeat, NMT, SDO, Emergency and PDOs)
        private Dictionary<ushort, ODEntry> GetODEntriesCommObjects() =>
            this.CommunicationObjects.Services.Concat(this.TransmitPDOs.Items)
                .Concat(this.ReceivePDOs.Items).Concat(this.SRDOs.Items).SelectMany(co => co.GetODEntries())
                .OrderBy(kvp => kvp.Key).ToDictionary(entry => entry.Key, entry => entry.Value);

        /// <summary>
        /// Serializes a VAR entry as index (2 bytes), object type (1), data type (2) and attributes
        /// (1), then the optional default, low and high limit bytes. The header is 6 bytes, and the
        /// optional fields carry no flags, so a reader must know from the attributes which of them
        /// are present.
        /// </summary>
        private byte[] CreateVarTypeStructure(ODEntry odEntry)
        {
            var varRecords = new List<byte>();
            var index = new byte[2];
            var objectType = new byte[1];
            var subIndexDataType = new byte[2];
            var attributes = new byte[1];
            var defaultValue = new byte[] { };
            var loLimit = new byte[] { };
            var hiLimit = new byte[] { };

            index = BitConverter.GetBytes(odEntry.Index);
            objectType[0] = (byte) odEntry.ObjectType;
            // A VAR keeps its value description in its first sub-entry. Without sub-entries, the
            // data type and attribute bytes stay zero and no value fields follow.
            var si_0 = odEntry.SubEntries != null & odEntry.SubEntries.Count > 0
                ? odEntry.SubEntries.First().Value
                : null;
            if (si_0 != null)
            {
                subIndexDataType = BitConverter.GetBytes((ushort) si_0.DataType);
                attributes[0] = si_0.GetAttributesValue();
                if (si_0.HasDefaultValue)
                    defaultValue = ODSubEntry.GetFieldBytes(si_0.DefaultValue, si_0.DataType);
                if (si_0.HasLoLimit)
                    loLimit = ODSubEntry.GetFieldBytes(si_0.LoLimit, si_0.DataType);
                if (si_0.HasHiLimit)
                    hiLimit = ODSubEntry.GetFieldBytes(si_0.HiLimit, si_0.DataType);
            }

            varRecords.AddRange(index);
            varRecords.AddRange(objectType);
            varRecords.AddRange(subIndexDataType);
            varRecords.AddRange(attributes);
            varRecords.AddRange(defaultValue);
            varRecords.AddRange(loLimit);
            varRecords.AddRange(hiLimit);
            return varRecords.ToArray();
        }

        /// <summary>
        /// Serializes an ARRAY as index (2), object type (1), one shared element data type (2) and
        /// element count (1), followed by each non-zero sub-index. Each element is written as
        /// sub-index, attributes, optional default and limits, and a 2-byte mapping index when the
        /// element is PDO-mappable. Elements carry no data type of their own.
        /// </summary>
        private byte[] CreateArrayTypeStructure(ODEntry odEntry)
        {
            var arrayRecords = new List<byte>();
            //Index
            var index = new byte[2];
            index = BitConverter.GetBytes(odEntry.Index);
            //Object Type
            var objectType = new byte[1];
            objectType[0] = (byte) odEntry.ObjectType;
            //SubIndex
            var subIndexDataType = new byte[2];
            // The shared element type is read from the sub-entry keyed 1. It stays zero when fewer
            // than two sub-entries exist.
            if (odEntry.SubEntries != null && odEntry.SubEntries.Count >= 2)
                subIndexDataType = BitConverter.GetBytes((ushort) odEntry.SubEntries[1].DataType);
            //SubItems
            var subItems = new byte[1];
            // Sub-index 0 holds the element count, so it is left out of both the count and the
            // element list. The byte cast wraps at 256, so 256 elements would be written as 0.
            subItems[0] = (byte) (odEntry.SubEntries?.Values.Count(se => se.SubIndex != 0) ?? 0);

            var subEntries = new List<byte>();
            if (odEntry.SubEntries != null && odEntry.SubEntries.Count > 0)
            {
                foreach (var ent in odEntry.SubEntries.Values)
                {
                    // Elements follow the enumeration order of SubEntries, not a sort by
                    // sub-index.
                    if (ent.SubIndex == 0)
                        continue;
                    var subIndex = new byte[1];
                    var attributes = new byte[1];
                    var defaultValue = new byte[] { };
                    var loLimit = new byte[] { };
                    var hiLimit = new byte[] { };
                    var mappingIndex = new byte[] { };

                    //SubIndex
                    subIndex[0] = ent.SubIndex;
                    //Attributes
                    attributes[0] = ent.GetAttributesValue();
                    //DefaultValue
                    if (ent.HasDefaultValue)
                        defaultValue = ODSubEntry.GetFieldBytes(ent.DefaultValue, ent.DataType);
                    //LoLimitt
                    if (ent.HasLoLimit)
                        loLimit = ODSubEntry.GetFieldBytes(ent.LoLimit, ent.DataType);
                    //HiLimit
                    if (ent.HasHiLimit)
                        hiLimit = ODSubEntry.GetFieldBytes(ent.HiLimit, ent.DataType);
                    //Mapping Index
                    if (ent.TPDO_Mappable || ent.RPDO_Mappable)
                        mappingIndex = BitConverter.GetBytes((ushort) ent.MappingIndex);
                    // A mapping index is only written for TPDO- or RPDO-mappable elements. A
                    // reader therefore needs the attributes to know whether these 2 bytes follow.
                    subEntries.AddRange(subIndex);
                    subEntries.AddRange(attributes);
                    subEntries.AddRange(defaultValue);
                    subEntries.AddRange(loLimit);
                    subEntries.AddRange(hiLimit);
                    subEntries.AddRange(mappingIndex);
                }
            }

            arrayRecords.AddRange(index);
            arrayRecords.AddRange(objectType);
            arrayRecords.AddRange(subIndexDataType);
            arrayRecords.AddRange(subItems);
            arrayRecords.AddRange(subEntries);
            return arrayRecords.ToArray();
        }

        /// <summary>
        /// Serializes a RECORD as index (2), object type (1) and member count (1). Unlike the ARRAY
        /// layout, there is no shared data type; instead each member carries its own 2-byte data
        /// type after its sub-index.
        /// </summary>
        private byte[] CreateRecordTypeStructure(ODEntry odEntry)
        {
            var recordTypeRecords = new List<byte>();
            //Index
            var index = new byte[2];
            index = BitConverter.GetBytes(odEntry.Index);
            //Object Type
            var objectType = new byte[1];
            objectType[0] = (byte) odEntry.ObjectType;
            //SubIndex
            var subItems = new byte[1];
            // As in the ARRAY layout, sub-index 0 is excluded from the count and from the member
            // list.
            subItems[0] = (byte) (odEntry.SubEntries?.Values.Count(se => se.SubIndex != 0) ?? 0);
            var mappingIndex = new byte[] { };
            var subEntries = new List<byte>();

            if (odEntry.SubEntries != null && odEntry.SubEntries.Count > 0)
            {
                foreach (var ent in odEntry.SubEntries.Values)
                {
                    if (ent.SubIndex == 0)
                        continue;
                    // Every buffer, including mappingIndex declared outside the loop, is reset for
                    // each member, so values from one member never carry into the next.
                    var subi = new byte[1];
                    mappingIndex = new byte[] { };
                    var dataty = new byte[2];
                    var attri = new byte[1];
                    var defaultValue = new byte[] { };
                    var loLimit = new byte[] { };
                    var hiLimit = new byte[] { };

                    //SubIndex
                    subi[0] = ent.SubIndex;
                    //DataType
                    dataty = BitConverter.GetBytes((ushort) ent.DataType);
                    //Attributes
                    attri[0] = ent.GetAttributesValue();
                    //DefaultValue
                    if (ent.HasDefaultValue)
                        defaultValue = ODSubEntry.GetFieldBytes(ent.DefaultValue, ent.DataType);
                    //LoLimitt
                    if (ent.HasLoLimit)
                        loLimit = ODSubEntry.GetFieldBytes(ent.LoLimit, ent.DataType);
                    //HiLimit
                    if (ent.HasHiLimit)
                        hiLimit = ODSubEntry.GetFieldBytes(ent.HiLimit, ent.DataType);
                    //Mapping Index
                    if (ent.TPDO_Mappable || ent.RPDO_Mappable)
                        mappingIndex = BitConverter.GetBytes((ushort) ent.MappingIndex);

                    // Member layout is sub-index (1), data type (2), attributes (1), optional
                    // default, low and high limit, and an optional 2-byte mapping index.
                    subEntries.AddRange(subi);
                    subEntries.AddRange(dataty);
                    subEntries.AddRange(attri);
                    subEntries.AddRange(defaultValue);
                    subEntries.AddRange(loLimit);
                    subEntries.AddRange(hiLimit);
                    subEntries.AddRange(mappingIndex);
                }
            }

            recordTypeRecords.AddRange(index);
            recordTypeRecords.AddRange(objectType);
            recordTypeRecords.AddRange(subItems);
            recordTypeRecords.AddRange(subEntries);
            return recordTypeRecords.ToArray();
        }

        /// <summary>
        /// Chooses the layout by object type. Any type other than VAR, ARRAY or RECORD yields null
        /// instead of bytes.
        /// </summary>
        private byte[] GetODEntryRecords(ODEntry odEntry)
        {
            switch (odEntry.ObjectType)
            {
                case ObjectType.VAR:
                    return CreateVarTypeStructure(odEntry);
                case ObjectType.ARRAY:
                    return CreateArrayTypeStructure(odEntry);
                case ObjectType.RECORD:
                    return CreateRecordTypeStructure(odEntry);
            }
            // The null result is passed on to CombineByteArrays by both section builders.
            return null;
        }

        /// <summary>
        /// Builds the communication entry section: id 0x1020, a 2-byte length, a 2-byte entry
        /// count, then every entry's layout in dictionary order. Any exception is swallowed and
        /// null is returned instead.
        /// </summary>
        private byte[] GetODRecordStructureCommObjects(Dictionary<ushort, ODEntry> odEntries)
        {
            try
            {
                var odEntryRecords = new List<byte>();
                var subId = new byte[2];
                var length = new byte[2];
                var itemNumber = new byte[2];
                var odEntriesBytes = new byte[] { };
                // OD Entries
                subId = BitConverter.GetBytes((ushort) 0x1020);
                // Total number of ODEntries
                itemNumber = BitConverter.GetBytes((ushort) odEntries.Count);
                // Parse individual OD Entries
                foreach (var odEntry in odEntries.Values)
                {
                    odEntriesBytes = SimuGeneralMethods.CombineByteArrays(odEntriesBytes, GetODEntryRecords(odEntry));
                }

                // The length covers the count field and the entry bytes, not the id, the length
                // field itself or the pad byte. For example, 13 bytes of entries give a length of
                // 15 and a 20-byte section: 2+2+2+13 plus one pad byte. The ushort cast wraps for
                // bodies over 65535 bytes.
                length = BitConverter.GetBytes((ushort) (itemNumber.Length + odEntriesBytes.Length));
                odEntryRecords.AddRange(subId);
                odEntryRecords.AddRange(length);
                odEntryRecords.AddRange(itemNumber);
                odEntryRecords.AddRange(odEntriesBytes);
                // The 6-byte header is even, so one zero byte after an odd entry list keeps the
                // whole section an even number of bytes.
                if (odEntriesBytes.Length % 2 == 1)
                    odEntryRecords.Add(0);
                return odEntryRecords.ToArray();
            }
            catch
            {
            }
            // Reached only after an exception; FillRecordStructure then adds nothing for this
            // section.
            return null;
        }

        /// <summary>
        /// Same layout, length rule and padding as GetODRecordStructureCommObjects, but for
        /// application entries under id 0x1030.
        /// </summary>
        private byte[] GetODRecordStructureAppObjects(Dictionary<ushort, ODEntry> odEntries)
        {
            try
            {
                var odEntryRecords = new List<byte>();
                var odEntryBytes = new byte[2];
                var length = new byte[2];
                var itemNumber = new byte[2];
                var odEntriesBytes = new byte[] { };
                var odEntriesBytesList = new List<byte>();
                // OD Entries
                odEntryBytes = BitConverter.GetBytes((ushort) 0x1030);
                // Total number of ODEntries
                itemNumber = BitConverter.GetBytes((ushort) odEntries.Count);
                // Parse individual OD Entries
                foreach (var odEntry in odEntries.Values)
                {
                    odEntriesBytes = SimuGeneralMethods.CombineByteArrays(odEntriesBytes, GetODEntryRecords(odEntry));
                }

                var odEntriesBytesLength = odEntriesBytes.Length;
                length = BitConverter.GetBytes((ushort) (itemNumber.Length + odEntriesBytesLength));
                odEntryRecords.AddRange(odEntryBytes);
                odEntryRecords.AddRange(length);
                odEntryRecords.AddRange(itemNumber);
                odEntryRecords.AddRange(odEntriesBytes);
                // Pads the section to an even size, matching the communication section.
                if (odEntriesBytesLength % 2 == 1)
                    odEntryRecords.Add(0);
                return odEntryRecords.ToArray();
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Builds a string catalog section: id, 2-byte length, 2-byte count, one 2-byte offset per
        /// string, then each string as a 2-byte length followed by its ASCII bytes. No pad byte is
        /// added. It also overwrites each string sub-entry's DefaultValue with its 1-based position
        /// in the catalog. The entry section must therefore be built after this call to carry those
        /// positions.
        /// </summary>
        private byte[] CreateStringCatalogs(Dictionary<ushort, ODEntry> odEntries, ushort subRecordId)
        {
            var stringCatalogs = new List<byte>();

            // Collect all string SubEntries
            var stringSubEntries = odEntries.Values
                .SelectMany(od => od.SubEntries.Values)
                .Where(se => se.DataType == DataType.VISIBLE_STRING || se.DataType == DataType.BYTE_STRING)
                .ToList();

            // SubId (no specific order)
            byte[] subId = BitConverter.GetBytes(subRecordId);

            // Number of string entries
            byte[] count = BitConverter.GetBytes((ushort) stringSubEntries.Count);

            // Length indicates total payload length
            byte[] length = new byte[2];

            // Offsets count from the start of the count field. With strings "AB" and "XYZ", the
            // first offset is 2+2*2=6 and the second is 6+2+2=10. The length field is
            // 2+4+(2+2)+(2+3)=15.
            var stringValuesBytes = new List<byte>();
            var addressList = new List<ushort>();

            // Start of strings region after: (2 count bytes) + (2*count address bytes)
            int currentOffset = 2 + stringSubEntries.Count * 2;

            // Strings from VISIBLE_STRING and BYTE_STRING sub-entries appear in entry order, then
            // sub-entry enumeration order. That same order decides the positions stored in
            // DefaultValue.
            foreach (var se in stringSubEntries)
            {
                addressList.Add((ushort) currentOffset);
                string val = se.StringValue ?? string.Empty;
                // Encoding.ASCII writes '?' for characters outside ASCII, so the stored length is
                // the encoded byte count. A null string is stored with length 0.
                byte[] bytes = Encoding.ASCII.GetBytes(val);
                ushort len = (ushort) bytes.Length;
                stringValuesBytes.AddRange(BitConverter.GetBytes(len));
                stringValuesBytes.AddRange(bytes);
                // Advance offset by 2 (length) + bytes
                currentOffset += 2 + bytes.Length;

                // Uint32 defaultValue is indexes the variables string on stringVariables
                se.DefaultValue = (uint) addressList.Count;
            }

            var addressBytes = new List<byte>();
            foreach (var addr in addressList)
            {
                addressBytes.AddRange(BitConverter.GetBytes(addr));
            }

            // Concatenate: count | addresses | strings
            byte[] payload = addressBytes.ToArray();
            byte[] values = stringValuesBytes.ToArray();
            // The length excludes the id and the length field itself, the same rule the entry
            // sections use.
            length = BitConverter.GetBytes((ushort) (count.Length + payload.Length + values.Length));

            stringCatalogs.AddRange(subId);
            stringCatalogs.AddRange(length);
            stringCatalogs.AddRange(count);
            stringCatalogs.AddRange(payload);
            stringCatalogs.AddRange(values);

            return stringCatalogs.ToArray();
        }

        /// <summary>
        /// Writes id (2), text length (2) and ASCII text. An empty or null text gives a 4-byte
        /// segment holding just the id and a zero length.
        /// </summary>
        private byte[] BuildTextSegment(ushort infoId, string text)
        {
            var segment = new List<byte>();
            var idBytes = BitConverter.GetBytes(infoId);
            var textBytes = Encoding.ASCII.GetBytes(text ?? string.Empty);
            var lenField = BitConverter.GetBytes((ushort)textBytes.Length);
            segment.AddRange(idBytes);
            segment.AddRange(lenField);
            segment.AddRange(textBytes);
            return segment.ToArray();
        }

        /// <summary>
        /// The file-info segment under 0xAB01 always has empty text, so it is always 4 bytes long.
        /// </summary>
        private byte[] BuildFileInfoSegment()
        {
            // InfoTextLength = 0, text empty
            string infoText = string.Empty;
            return BuildTextSegment(0xAB01, infoText);
        }

        /// <summary>
        /// The comments segment under 0xAB02 is likewise always an empty 4-byte segment.
        /// </summary>
        private byte[] BuildCommentsSegment()
        {
            // Empty comment segment (length=0)
            string comment = string.Empty;
            return BuildTextSegment(0xAB02, comment);
        }

        /// <summary>
        /// The device-info segment under 0xAB03 is built from an empty string and is always 4
        /// bytes.
        /// </summary>
        private byte[] BuildDeviceInfoSegment(Dictionary<ushort, ODEntry> odEntriesApp)
        {
            string devInfo = string.Empty;
            return BuildTextSegment(0xAB03, devInfo);
        }

        /// <summary>
        /// Builds the 0xAB04 object-info segment. The 2-byte id is followed directly by the body,
        /// with no length field. For each entry, in index order, it writes index (2), sub-entry
        /// count (1), mask (1), name length (1), name, comment length (2) and comment. Each
        /// sub-entry follows in sub-index order with the same fields, except that it starts with a
        /// 2-byte sub-index instead of the entry index and count.
        /// </summary>
        private byte[] BuildObjectInfoSegment(Dictionary<ushort, ODEntry> allEntries)
        {
            var segment = new List<byte>();
            var infoId = BitConverter.GetBytes((ushort) 0xAB04);
            var body = new List<byte>();
            foreach (var odEntry in allEntries.Values.OrderBy(e => e.Index))
            {
                var index = BitConverter.GetBytes(odEntry.Index);
                var nrOfEntries = new byte[1];
                // This count includes sub-index 0, unlike the element counts in the ARRAY and
                // RECORD layouts.
                nrOfEntries[0] = (byte) odEntry.SubEntries.Count;
                // Bit 0x01 marks a name and bit 0x02 marks a comment. The length fields are
                // written even when their text is absent, and then they are zero.
                var mask = new byte[1];
                mask[0] = 0;
                if (!string.IsNullOrEmpty(odEntry.Name))
                    mask[0] |= 0x01;
                if (!string.IsNullOrEmpty(odEntry.Comment))
                    mask[0] |= 0x02;
                var nameLen = new byte[1];
                var name = new byte[] { };
                if (!string.IsNullOrEmpty(odEntry.Name))
                {
                    // Name lengths are 1 byte, so an ASCII name over 255 bytes would have its
                    // length wrap while the full name is still written.
                    nameLen[0] = (byte)Encoding.ASCII.GetByteCount(odEntry.Name);
                    name = Encoding.ASCII.GetBytes(odEntry.Name);
                }
                var commentLen = new byte[2];
                var comment = new byte[0];
                if (!string.IsNullOrEmpty(odEntry.Comment))
                {
                    commentLen = BitConverter.GetBytes((ushort)Encoding.ASCII.GetByteCount(odEntry.Comment));
                    comment = Encoding.ASCII.GetBytes(odEntry.Comment);
                }
                body.AddRange(index);
                body.AddRange(nrOfEntries);
                body.AddRange(mask);
                body.AddRange(nameLen);
                body.AddRange(name);
                body.AddRange(commentLen);
                body.AddRange(comment);
                foreach (var subEntry in odEntry.SubEntries.Values.OrderBy(s => s.SubIndex))
                {
                    // The sub-index is widened to 2 bytes here, while the ARRAY and RECORD layouts
                    // store it as 1 byte.
                    var si = BitConverter.GetBytes((short)subEntry.SubIndex);
                    var sMask = new byte[1];
                    sMask[0] = 0;
                    if (!string.IsNullOrEmpty(subEntry.Name))
                        sMask[0] |= 0x01;
                    if (!string.IsNullOrEmpty(subEntry.Comment))
                        sMask[0] |= 0x02;
                    var sNameLen = new byte[1];
                    var sName = new byte[] { };
                    if (!string.IsNullOrEmpty(subEntry.Name))
                    {
                        sNameLen[0] = (byte)Encoding.ASCII.GetByteCount(subEntry.Name);
                        sName = Encoding.ASCII.GetBytes(subEntry.Name);
                    }
                    var sCommentLen = new byte[2];
                    var sComment = new byte[0];
                    if (!string.IsNullOrEmpty(subEntry.Comment))
                    {
                        sCommentLen = BitConverter.GetBytes((ushort)Encoding.ASCII.GetByteCount(subEntry.Comment));
                        sComment = Encoding.ASCII.GetBytes(subEntry.Comment);
                    }
                    body.AddRange(si);
                    body.AddRange(sMask);
                    body.AddRange(sNameLen);
                    body.AddRange(sName);
                    body.AddRange(sCommentLen);
                    body.AddRange(sComment);
                }
            }
            segment.AddRange(infoId);
            segment.AddRange(body);
            return segment.ToArray();
        }

        /// <summary>
        /// Builds the 0x1040 section from the four text and object-info segments, with a 2-byte
        /// length equal to the sum of the segment sizes.
        /// </summary>
        private byte[] BuildEDSInfo(Dictionary<ushort, ODEntry> odEntriesComm, Dictionary<ushort, ODEntry> odEntriesApp)
        {
            var edsInfo = new List<byte>();
            var subId = new byte[2];
            var length = new byte[2];
            var fileInfo = new byte[0];
            var comments = new byte[0];
            var deviceInfo = new byte[0];
            var objectInfo = new byte[0];
            subId = BitConverter.GetBytes((ushort) 0x1040);
            // Merges communication and application entries into one index-sorted set. ToDictionary
            // throws if both groups contain the same index.
            var all = odEntriesComm.Concat(odEntriesApp).OrderBy(kvp => kvp.Key).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            fileInfo = BuildFileInfoSegment();
            comments = BuildCommentsSegment();
            deviceInfo = BuildDeviceInfoSegment(odEntriesApp);
            objectInfo = BuildObjectInfoSegment(all);
            length = BitConverter.GetBytes((ushort) (fileInfo.Length + comments.Length + deviceInfo.Length + objectInfo.Length));
            edsInfo.AddRange(subId);
            edsInfo.AddRange(length);
            edsInfo.AddRange(fileInfo);
            edsInfo.AddRange(comments);
            edsInfo.AddRange(deviceInfo);
            edsInfo.AddRange(objectInfo);
            return edsInfo.ToArray();
        }

        /// <summary>
        /// Utility to apply SRDO/PDO mappings from CANOpenFeature objects into app-specific ODEntries (0x6xxx)
        /// and assign mapping indexes (sub-index and object address) on the producing entries.
        /// </summary>
        private Dictionary<ushort, ODEntry> ProcessMappings()
        {
            // Builds app entries keyed by object address. Each one is an ARRAY whose sub-index 0
            // counts its mapped elements.
            var mappedEntries = new Dictionary<ushort, ODEntry>();

            // Track per-type/direction counts of mapped bits
            var mappingCounters = new Dictionary<(Ralsanix.Interfaces.VarDataType type, bool isTransmit), ushort>();
            // Process CANOpenFeature PDO objects
            foreach (var featureItem in FeatureItems)
            {
                // Only parts that are DataObjects contribute mappings; the device description and
                // the communication objects are skipped.
                if (featureItem is DataObjects dataObj)
                {
                    foreach (var item in dataObj.Items)
                    {
                        // SRDOs count as transmit only when their type key is 2. Other SRDOs share
                        // the receive-side counters and addresses but get neither mappable flag.
                        bool isTransmit = item is TransmitPDO || item is SRDO srdo && srdo.Type.Key == 2;
                        bool isReceive = item is ReceivePDO;
                        // Process all mappings for this item in a single loop
                        foreach (var canOpenVar in item.CANOpenVars)
                        {
                            // Resolve a SimuVariable by name
                            var simuVar = SimuGeneralMethods.SimuVariables.FirstOrDefault(x =>
                                x.Source.Equals(canOpenVar.Variable));
                            // A variable that is empty, has no matching SimuVariable or differs in
                            // data type is unbound by clearing its name. This change to the model
                            // remains even if building the record fails later.
                            if (string.IsNullOrEmpty(canOpenVar.Variable) || simuVar == null
                                                                          || simuVar != null && !canOpenVar.DataType.Equals(simuVar.Type.ToString()))
                            {
                                canOpenVar.Variable = string.Empty;
                                continue;
                            }
                            // Counters are kept per pair of data type and direction, so each pair
                            // fills its own run of object addresses.
                            var type = (Ralsanix.Interfaces.VarDataType)Enum.Parse(typeof(Ralsanix.Interfaces.VarDataType), canOpenVar.DataType);
                            if (!mappingCounters.ContainsKey((type, isTransmit)))
                                mappingCounters[(type, isTransmit)] = 0;
                            var next = (ushort)(mappingCounters[(type, isTransmit)] + 1);
                            mappingCounters[(type, isTransmit)] = next;
                            // Determine the target object address for this class/type/direction and index
                            ushort index = (ushort)((next - 1) / 8);
                            // Each object holds eight variables of one type and direction. With
                            // base address B, the 1st to 8th variables go to B and the 9th goes to
                            // B+1, since (9-1)/8=1.
                            var objAddr = (ushort)(CANopenStructure.GetAppObjectBaseIndex(type, isTransmit) + index);
                            // Write back canOpenVar.Object for the developer (0x6xxx)
                            canOpenVar.Object = $"0x{objAddr:X}";
                            // Build ODEntry & SubEntry
                            if (!mappedEntries.ContainsKey(objAddr))
                            {
                                // A new object starts with sub-index 0 as an UNSIGNED8 constant
                                // holding 0. Being added first, it is the First() entry read
                                // below.
                                ODEntryBuilder.Create(objAddr, ObjectType.ARRAY)
                                .WithSubEntry(0, DataType.UNSIGNED8, 0, AccessType.CONST, false, false)
                               .AddTo(mappedEntries);
                            }

                            ODEntry odEntry = mappedEntries[objAddr];
                            var subIndexEntry = odEntry.SubEntries.First().Value;
                            // Incrementing the count gives the new element's sub-index, so
                            // elements take sub-indexes 1 to 8 in mapping order.
                            subIndexEntry.DefaultValue++;
                            var subIndex = (byte)subIndexEntry.DefaultValue;
                            var bytes = new byte[4];
                            // Up to four bytes of the variable's encoding are copied into a zeroed
                            // buffer, so a shorter encoding is padded with zero high bytes. The
                            // result becomes the mapping index, and the serializers write only its
                            // low 16 bits.
                            var valueBytes = SimuTools.VariableEncoding(simuVar);
                            for (var i = 0; i < valueBytes.Count && i < 4; i++)
                            {
                                bytes[i] = valueBytes[i];
                            }
                            var valueUInt = BitConverter.ToUInt32(bytes, 0);
                            var mappingIndex = BitConverter.ToUInt32(bytes, 0);
                            // Each mapped element is read-write and has a default value of 0. Its
                            // mappable flags follow the direction worked out for its PDO or SRDO.
                            odEntry.SubEntries[subIndex] = new ODSubEntry
                            {
                                SubIndex = subIndex,
                                DataType = CANopenStructure.GetDataTypeFromBaseDataType(canOpenVar.DataType),
                                DefaultValue = 0,
                                Access = AccessType.RW,
                                TPDO_Mappable = isTransmit,
                                RPDO_Mappable = isReceive,
                                MappingIndex = mappingIndex
                            };
                            // Back-patch: set the SubEntry[0] default value
                            odEntry.SubEntries.First().Value.DefaultValue = subIndex;
                        }
                    }
                }
            }

            // Returned sorted by address, so the app entry section and its string catalog list
            // objects in ascending order.
            return mappedEntries.OrderBy(kvp => kvp.Key).ToDictionary(entry => entry.Key, entry => entry.Value);
        }
        /// <summary>
        /// Construct the SELDELIN record structure (CRC + device + ODEntries + catalogs)
        /// from the current state of the feature model. All OD entries, including app (0x6xxx) and
        /// communication objects (PDOs/SRDOs), are regenerated here.
        /// </summary>
        public void FillRecordStructure()
        {
            // Any exception is swallowed. Because RecordBytes is only filled at the end, a failure
            // before that point leaves it empty, for example when a part is unset.
            try
            {
                RecordBytes.Clear();
                // Mapping runs first, so the app entries and each variable's Object string are
                // regenerated from the current bindings on every fill.
                var odEntriesApp = ProcessMappings();
                // The sub-index counters are reset after the app mapping and before the
                // communication entries are generated from the services and data objects.
                CO_DataObject.ResetSubIndexCounters();
                // The communication entries come from the services plus the transmit, receive and
                // SRDO items, sorted by index. All four of those parts must be set, and a
                // duplicate index makes ToDictionary throw.
                var odEntriesComm = GetODEntriesCommObjects();
                int recordId = 0xC100;
                var recordIdBytes = new byte[2];
                var crcBytes = new byte[4];
                var deviceBytes = new byte[] { };
                var appStrings = new byte[] { };
                var commStrings = new byte[] { };
                var commBytes = new byte[] { };
                var appBytes = new byte[] { };
                var edsBytes = new byte[] { };
                recordIdBytes = BitConverter.GetBytes((ushort) recordId);
                deviceBytes = this.DeviceDescription.GetRecordStructure();
                // Each string catalog is built before its entry section, because building the
                // catalog writes the string positions into DefaultValue, which the entry section
                // then serializes.
                commStrings = CreateStringCatalogs(odEntriesComm, 0x1021);
                commBytes = GetODRecordStructureCommObjects(odEntriesComm);

                appStrings = CreateStringCatalogs(odEntriesApp, 0x1031);
                appBytes = GetODRecordStructureAppObjects(odEntriesApp);
                // Combines the communication and application entries into the 0x1040 info section.
                edsBytes = BuildEDSInfo(odEntriesComm, odEntriesApp);
                // The CRC-32 is seeded with 0xFFFFFFFF and covers the record id, device,
                // communication entries and strings, and application entries and strings, in the
                // same order they are appended below.
                crcBytes = BitConverter.GetBytes(SeldelinCrc32.SeldelinComputeCrc(SimuGeneralMethods.CombineByteArrays(recordIdBytes, deviceBytes, commBytes, commStrings, appBytes, appStrings), 0xFFFFFFFF));
                // Final layout: record id (2), CRC (4), device description, communication entries,
                // communication strings, application entries and application strings.
                RecordBytes.AddRange(recordIdBytes);
                RecordBytes.AddRange(crcBytes);
                RecordBytes.AddRange(deviceBytes);
                RecordBytes.AddRange(commBytes);
                RecordBytes.AddRange(commStrings);
                RecordBytes.AddRange(appBytes);
                RecordBytes.AddRange(appStrings);
            }
            catch
            {
            }
        }
    }
}
