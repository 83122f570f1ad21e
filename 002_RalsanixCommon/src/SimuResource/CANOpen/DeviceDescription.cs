/*
 * Holds a device's identity and bus settings: bit rate, node ID, vendor and product data, and
 * version numbers. Clone copies every field into a new instance with the same name and parent, and
 * GetRecordStructure packs the bit-rate key and node ID into a short byte record.
 */
using System;
using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource.CANOpen
{
    public class DeviceDescription : CANOpenFeatureItem
    {
        #region Properties

        /// <summary>
        /// Only the byte key goes into the record; the text is not used there.
        /// </summary>
        public KeyValuePair<byte, string> BitRate { get; set; }

        /// <summary>
        /// Emergency and SRDO read this value to derive identifiers from the node ID.
        /// </summary>
        public byte NodeID { get; set; }

        public string VendorName { get; set; }

        public string VendorID { get; set; }

        public string ProductName { get; set; }

        public string OrderCode { get; set; }

        public UInt16 ApplicationVersion { get; set; }

        public UInt16 ApplicationRevision { get; set; }

        public byte FileVersion { get; set; }

        public byte FileRevision { get; set; }

        public string CreatedBy { get; set; }

        public string ModifiedBy { get; set; }

        public string AdditionalInfo { get; set; }

        #endregion

        #region Constructor

        public DeviceDescription( string name, ICANOpenFeatureItem parent )
        {
            Name = name;
            Parent = parent;
        }

        #endregion

        #region Methods

        public override T Clone<T>()
        {
            return new DeviceDescription( Name, Parent ) {
                BitRate = BitRate,
                NodeID = NodeID,
                VendorName = VendorName,
                VendorID = VendorID,
                ProductName = ProductName,
                OrderCode = OrderCode,
                ApplicationVersion = ApplicationVersion,
                ApplicationRevision = ApplicationRevision,
                FileVersion = FileVersion,
                FileRevision = FileRevision,
                CreatedBy = CreatedBy,
                ModifiedBy = ModifiedBy,
                AdditionalInfo = AdditionalInfo
            } as T;
        }

        /// <summary>
        /// Get RECORD structure for building OD entry
        /// </summary>
        /// <returns></returns>
        public byte[] GetRecordStructure()
        {
            // The layout is the UInt16 0x1010, a UInt16 length of 2, then one bit-rate byte and
            // one node-ID byte, six bytes in all. BitConverter uses the machine byte order, so on
            // a little-endian machine Key 3 and NodeID 5 give 10 10 02 00 03 05 in hex.
            try
            {
                List<byte> bytesList = new List<byte>( );

                byte[] constantField = new byte[ 2 ] { 0, 0 };
                byte[] lengthField = new byte[ 2 ] { 0, 0 };
                byte[] currentBitRate = new byte[ 1 ] { 0 };
                byte[] nodeIDStr = new byte[ 1 ] { 0 };

                constantField = BitConverter.GetBytes( ( UInt16 ) 0x1010 );
                currentBitRate[ 0 ] = BitRate.Key;
                nodeIDStr[ 0 ] = NodeID;
                // The length counts only the payload that follows, not the four header bytes.
                lengthField = BitConverter.GetBytes( ( UInt16 ) ( currentBitRate.Length + nodeIDStr.Length ) );

                bytesList.AddRange( constantField );
                bytesList.AddRange( lengthField );
                bytesList.AddRange( currentBitRate );
                bytesList.AddRange( nodeIDStr );

                return bytesList.ToArray( );
            }
            catch
            {
                // On failure, callers get null instead of an exception.
                return null;
            }
        }

        #endregion
    }
}
