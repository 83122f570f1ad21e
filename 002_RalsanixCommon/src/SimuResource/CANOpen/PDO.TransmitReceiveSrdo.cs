/*
 * Defines the transmit PDO, receive PDO and SRDO, each of which turns its settings into a
 * communication record and a mapping array in the object dictionary. Each object's position in its
 * parent DataObjects Items list is added to a base index. List order therefore decides which
 * indices an object occupies, and the object must be in that list when GetODEntries runs.
 * AddMappingSubEntries fills the mapping entries from CANOpenVars after sub-entry 0 receives their
 * count. DisplayName builds a localized label once a grandparent exists, and Clone copies the
 * settings and clones each mapped variable.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ralsanix.Common.SimuResource.CANOpen
{
    /// <summary>
    /// Transmit PDO
    /// </summary>
    public class TransmitPDO : PDO
    {
        #region Properties

        /// <summary>
        /// DisplayName is computed on read and left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                // Empty until the object sits below a parent that itself has a parent; after that
                // it joins the localized TPDO label, Number and Name as "<label> <Number> -
                // <Name>".
                if( this.Parent?.Parent == null )
                {
                    return string.Empty;
                }
                else
                {
                    return string.Format( "{0} {1} - {2}", GeneralMethods.mResourceManager.GetString( "STR_TPDO" ), this.Number, this.Name );
                }
            }
        }
        /// <summary>
        /// Gets or sets the Inhibit Time.
        /// </summary>
        /// <value>The Inhibit Time.</value>
        public string InhibitTime { get; set; }

        /// <summary>
        /// Gets or sets the Sync Start Value.
        /// </summary>
        /// <value>The Sync Start Value.</value>
        public string SyncStartValue { get; set; }

        /// <summary>
        /// Gets or sets the Inhibit Time checked value.
        /// </summary>
        /// <value>The Inhibit Time checked.</value>
        public bool InhibitTimeChecked { get; set; }

        /// <summary>
        /// Gets or sets the Sync Start Value checked value.
        /// </summary>
        /// <value>The Sync Start Value checked.</value>
        public bool SyncStartValueChecked { get; set; }

        #endregion

        #region Constructor

        public TransmitPDO( string name, ICANOpenFeatureItem parent )
        {
            Name = name;
            Parent = parent;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Generate the OD entries for Transmit PDO as a dictionary
        /// </summary>        
        /// <returns>Dictionary of OD entries</returns>
        /// <example>
        ///                                     \                                                     /----------- value
        /// { OD_Index, ODEntryBuilder.Create(0x1F80).WithSubEntry(0, DataType.UNSIGNED32, 1, AccessType.RW).Create() }         
        /// </example>
        public override Dictionary<ushort, ODEntry> GetODEntries()
        {
            var odEntry = new Dictionary<ushort, ODEntry>();

            // The position in the parent list offsets both indices: the PDO at index 2 uses 0x1802
            // and 0x1A02. IndexOf returns -1 when this object is not in the list, so it must be
            // listed first.
            int pdo_Numbering = this.GetParent<DataObjects>().Items.IndexOf( this );

            // CANID is hexadecimal text: "0x181" gives 385, which is written as sub-entry 1.
            uint cobid = Convert.ToUInt32( CANID, 16 ); 

            // Unchecked optional fields are overwritten with "0" on this object, so their earlier
            // text is lost from the object itself, not only left out of the entries.
            if( !InhibitTimeChecked )
                InhibitTime = "0";

            if( !EventTimerChecked )
                EventTimer = "0";

            if( !SyncStartValueChecked )
                SyncStartValue = "0";

            // The invariant culture makes "." the decimal separator; the value is scaled by 10 and
            // rounded, so "1.5" gives 15. The record declares 6 as its highest sub-index and skips
            // sub-index 4. EventTimer and SyncStartValue go through uint.Parse, so they must be
            // whole numbers.
            var inhibitTime = (uint)Math.Round( double.Parse( InhibitTime, CultureInfo.InvariantCulture ) * 10 );

            // Communications Parameter
            ODEntryBuilder.Create( ( ushort )( 0x1800 + pdo_Numbering ), ObjectType.RECORD )
                .WithSubEntry( 0, DataType.UNSIGNED8,   6,                  AccessType.CONST )
                .WithSubEntry( 1, DataType.UNSIGNED32,  cobid,              AccessType.CONST )
                .WithSubEntry( 2, DataType.UNSIGNED8,   this.TransTypeVal, AccessType.RW )
                .WithSubEntry( 3, DataType.UNSIGNED16,  inhibitTime,        AccessType.RW )
                .WithSubEntry( 5, DataType.UNSIGNED16,  uint.Parse(EventTimer), AccessType.RW)
                .WithSubEntry( 6, DataType.UNSIGNED8,   uint.Parse(SyncStartValue), AccessType.RW)
                .AddTo( odEntry );

            //Mapping Parameter
            uint cnt_CANOpenVars = ( uint ) CANOpenVars.Count;
            // The mapping array sits at 0x1A00 plus the same list position, with sub-entry 0
            // holding the number of mapped variables.
            var arrayBuilder = ODEntryBuilder.Create( ( ushort )( 0x1A00 + pdo_Numbering ), ObjectType.ARRAY );

            arrayBuilder.WithSubEntry(0, DataType.UNSIGNED8, cnt_CANOpenVars, AccessType.CONST);

            // Adds one sub-entry per mapped variable, after the count in sub-entry 0.
            this.AddMappingSubEntries(arrayBuilder, cnt_CANOpenVars, this.CANOpenVars);            

            arrayBuilder.AddTo( odEntry );

            return odEntry;
        }

        /// <summary>
        /// Each CANOpenVar is cloned so the copy's mapping list is independent; an empty list gives
        /// a new empty list, and CANOpenVars must not be null.
        /// </summary>
        public override T Clone<T>( )
        {
            List<CANOpenVar> copyVars = new List<CANOpenVar>();
            if(CANOpenVars.Count() > 0)
            {
                copyVars = CANOpenVars.Select(coVar => coVar.Clone()).ToList();
            }
            return new TransmitPDO( Name, Parent ) {
                Number = Number,
                CANID = CANID,
                Option29bit = Option29bit,
                Description = Description,
                DLC = DLC,
                TransmissionType = TransmissionType,
                TransTypeVal = TransTypeVal,
                EventTimer = EventTimer,
                DualChannelCrossCheck = DualChannelCrossCheck,
                EventTimerChecked = EventTimerChecked,
                InhibitTime = InhibitTime,
                SyncStartValue = SyncStartValue,
                InhibitTimeChecked = InhibitTimeChecked,
                SyncStartValueChecked = SyncStartValueChecked,
                CANOpenVars = copyVars
            } as T;
        }

        #endregion
    }

    /// <summary>
    /// Receive PDO
    /// </summary>
    public class ReceivePDO : PDO
    {
        #region Properties

        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                // Follows the same rule as the transmit PDO, using the RPDO label.
                if (this.Parent?.Parent == null)
                {
                    return string.Empty;
                }
                else
                {
                    return string.Format( "{0} {1} - {2}", GeneralMethods.mResourceManager.GetString( "STR_RPDO" ), this.Number, this.Name );
                }
            }
        }

        #endregion

        #region Constructor

        public ReceivePDO( string name, ICANOpenFeatureItem parent )
        {
            Name = name;
            Parent = parent;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Generate the OD entries for Receive PDO as a dictionary
        /// </summary>        
        /// <returns>Dictionary of OD entries</returns>
        /// <example>
        ///                                     \                                                     /----------- value
        /// { OD_Index, ODEntryBuilder.Create(0x1F80).WithSubEntry(0, DataType.UNSIGNED32, 1, AccessType.RW).Create() }         
        /// </example>
        public override Dictionary<ushort, ODEntry> GetODEntries()
        {
            var odEntry = new Dictionary<ushort, ODEntry>();

            // The position in the parent list offsets both indices: index 0 uses 0x1400 and
            // 0x1600.
            int pdo_Numbering = this.GetParent<DataObjects>().Items.IndexOf( this );

            uint cobid = Convert.ToUInt32(CANID, 16);

            // Only the event timer is optional here; unchecked, it is written back as "0". The
            // record declares 5 as its highest sub-index and writes only sub-indices 1, 2 and 5,
            // and EventTimer must parse as a whole number.
            if( !EventTimerChecked )
                EventTimer = "0";

            // Communications Parameter
            ODEntryBuilder.Create( ( ushort )( 0x1400 + pdo_Numbering ), ObjectType.RECORD )
                .WithSubEntry( 0, DataType.UNSIGNED8,   5,                  AccessType.CONST )
                .WithSubEntry( 1, DataType.UNSIGNED32,  cobid,              AccessType.CONST )
                .WithSubEntry( 2, DataType.UNSIGNED8,   this.TransTypeVal, AccessType.RW )
                .WithSubEntry( 5, DataType.UNSIGNED16,  uint.Parse(EventTimer), AccessType.RW)
                .AddTo( odEntry );

            //Mapping Parameter
            uint cnt_CANOpenVars = ( uint ) CANOpenVars.Count;
            // The receive mapping array is filled the same way as the transmit one.
            var arrayBuilder = ODEntryBuilder.Create( ( ushort )( 0x1600 + pdo_Numbering ), ObjectType.ARRAY);
            arrayBuilder.WithSubEntry(0, DataType.UNSIGNED8, cnt_CANOpenVars, AccessType.CONST);
            
            this.AddMappingSubEntries(arrayBuilder, cnt_CANOpenVars, this.CANOpenVars);

            arrayBuilder.AddTo( odEntry );

            return odEntry;
        }

        /// <summary>
        /// Mirrors the TransmitPDO clone without the inhibit-time and sync-start fields, which this
        /// class lacks.
        /// </summary>
        public override T Clone<T>()
        {
            List<CANOpenVar> copyVars = new List<CANOpenVar>();
            if (CANOpenVars.Count() > 0)
            {
                copyVars = CANOpenVars.Select(coVar => coVar.Clone()).ToList();
            }
            return new ReceivePDO( Name, Parent ) {
                Number = Number,
                CANID = CANID,
                Option29bit = Option29bit,
                Description = Description,
                DLC = DLC,
                TransmissionType = TransmissionType,
                TransTypeVal = TransTypeVal,
                EventTimer = EventTimer,
                DualChannelCrossCheck = DualChannelCrossCheck,
                EventTimerChecked = EventTimerChecked,
                CANOpenVars = copyVars
            } as T;
        }

        #endregion
    }

    /// <summary>
    /// SRDO
    /// </summary>
    public class SRDO : CO_DataObject
    {
        #region Properties

        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                // Follows the same rule as the PDOs, using the SRDO label.
                if (this.Parent?.Parent == null)
                {
                    return string.Empty;
                }
                else
                {
                    return string.Format("{0} {1} - {2}", GeneralMethods.mResourceManager.GetString("STR_SRDO"), this.Number, this.Name);
                }
            }
        }
        /// <summary>
        /// Gets or sets the SRDO Type
        /// </summary>
        public KeyValuePair<byte, string> Type { get; set; }

        /// <summary>
        /// Gets or sets the refresh time (SCT)
        /// </summary>
        public UInt16 RefreshTime_SCT { get; set; }

        /// <summary>
        /// Gets or sets SRVT
        /// </summary>
        public byte Reserved_SRVT { get; set; }

        /// <summary>
        /// Gets or sets second CANID for SRDO
        /// </summary>
        public string CANID2 { get; set; }

        /// <summary>
        /// If true then the second CANID is a 29 bit CANID
        /// </summary>
        public bool Option29bit2 { get; set; }

        #endregion

        #region Constructor

        public SRDO( string name, ICANOpenFeatureItem parent )
        {
            Name = name;
            Parent = parent;
        }

        #endregion        

        #region Methods

        public override Dictionary<ushort, ODEntry> GetODEntries()
        {
            // The node ID comes from the device description of the nearest CANOpenFeature above
            // Parent, so that ancestor must exist.
            uint nodeID = Parent.GetParent<CANOpenFeature>().DeviceDescription.NodeID;
            var odEntry = new Dictionary<ushort, ODEntry>();

            // The list position selects the record at 0x1301 plus the position and the mapping
            // array at 0x1381 plus the position.
            int pdo_Numbering = this.GetParent<DataObjects>().Items.IndexOf(this);
            
            // Sub-entry 1 takes the byte key of Type. Sub-entries 5 and 6 are derived from the
            // node ID, not from CANID or CANID2: node 3 gives 0x105 and 0x106, so each node takes
            // two consecutive values.
            ODEntryBuilder.Create( ( ushort )( 0x1301 + pdo_Numbering ), ObjectType.RECORD )
                .WithSubEntry( 0, DataType.UNSIGNED8, 6, AccessType.CONST )
                .WithSubEntry( 1, DataType.UNSIGNED8, this.Type.Key, AccessType.RW )
                .WithSubEntry( 2, DataType.UNSIGNED16, this.RefreshTime_SCT, AccessType.RW )
                .WithSubEntry( 3, DataType.UNSIGNED8, this.Reserved_SRVT, AccessType.RW )
                .WithSubEntry( 4, DataType.UNSIGNED8, this.TransTypeVal, AccessType.RW )
                .WithSubEntry( 5, DataType.UNSIGNED32, 0x00FF + (2*nodeID), AccessType.RW )
                .WithSubEntry( 6, DataType.UNSIGNED32, 0x0100 + (2*nodeID), AccessType.RW )
                .AddTo( odEntry );

            //Mapping Parameter
            uint cnt_CANOpenVars = ( uint ) CANOpenVars.Count;
            // The mapping array follows the same count-then-entries layout as the PDOs.
            var arrayBuilder = ODEntryBuilder.Create( ( ushort )( 0x1381 + pdo_Numbering ), ObjectType.ARRAY );
            arrayBuilder.WithSubEntry( 0, DataType.UNSIGNED8, cnt_CANOpenVars, AccessType.CONST );

            this.AddMappingSubEntries(arrayBuilder, cnt_CANOpenVars, this.CANOpenVars);            

            arrayBuilder.AddTo( odEntry );

            return odEntry;
        }

        /// <summary>
        /// Copies both identifiers and both 29-bit flags, and clones each mapped variable.
        /// </summary>
        public override T Clone<T>()
        {
            List<CANOpenVar> copyVars = new List<CANOpenVar>();
            if (CANOpenVars.Count() > 0)
            {
                copyVars = CANOpenVars.Select(coVar => coVar.Clone()).ToList();
            }
            return new SRDO( Name, Parent ) {
                Number = Number,
                Description = Description,
                Type = Type,
                DLC = DLC,
                TransmissionType = TransmissionType,
                TransTypeVal = TransTypeVal,
                RefreshTime_SCT = RefreshTime_SCT,
                Reserved_SRVT = Reserved_SRVT,
                CANID = CANID,
                Option29bit = Option29bit,
                CANID2 = CANID2,
                Option29bit2 = Option29bit2,
                CANOpenVars = copyVars
            } as T;
        }

        #endregion
    }
}
