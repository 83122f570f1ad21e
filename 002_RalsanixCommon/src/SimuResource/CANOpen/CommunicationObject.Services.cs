/*
 * Models five configurable CANopen services and turns each one into object-dictionary entries.
 * Each class keeps its settings as properties, many of them strings with companion check flags.
 * Its GetODEntries override converts those settings to numbers, builds one entry per index with
 * ODEntryBuilder, and collects the entries in a new dictionary keyed by index. Several overrides
 * write back to their own properties while doing this: they reset unchecked text fields to "0",
 * and Emergency also recomputes CANID, so calling GetODEntries changes the object. Clone<T> copies
 * the settings into a new instance with the same name and parent, and clones consumer lists item
 * by item.
 */
using Ralsanix.Common.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanix.Common.SimuResource.CANOpen
{
    /// <summary>
    /// Holds two switches that are packed into the single 32-bit value of index 0x1F80.
    /// </summary>
    public class NMTStartupOptions : CommunicationObject
    {
        #region Properties
        public bool OptionAutoStart { get; set; }

        public bool OptionSend { get; set; }

        #endregion

        #region Constructor

        public NMTStartupOptions( string name, ICANOpenFeatureItem parent )
        {
            Name = name;
            Parent = parent;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Generate the OD entries for NMT as a dictionary.
        /// </summary>        
        /// <returns>Dictionary of OD entries</returns>
        /// <example>
        ///                                     \                                                     /----------- value
        /// { OD_Index, ODEntryBuilder.Create(0x1F80).WithSubEntry(0, DataType.UNSIGNED32, 1, AccessType.RW).Create() }         
        /// </example>
        public override Dictionary<ushort, ODEntry> GetODEntries( )
        {
            var odEntry = new Dictionary<ushort, ODEntry>( );
            UInt32 sendAutoStart = 0;

            // Each combination maps to a fixed number: neither option gives 12, auto start alone
            // gives 8, and both give 2. Send without auto start matches no branch and keeps the
            // initial 0.
            if ( OptionAutoStart == false && OptionSend == false)
            {
                sendAutoStart = 12;
            }
            else if ( OptionAutoStart == true && OptionSend == false)
            {
                sendAutoStart = 8;
            }
            else if ( OptionAutoStart == true && OptionSend == true)
            {
                sendAutoStart = 2;
            }

            ODEntryBuilder.Create( 0x1F80, ObjectType.VAR )
                .WithSubEntry( 0, DataType.UNSIGNED32, sendAutoStart, AccessType.RW )
                .AddTo( odEntry );

            return odEntry;
        }

        /// <summary>
        /// Copies both switches into a new object that shares Name and Parent; the as T cast yields
        /// null when T is not compatible with NMTStartupOptions.
        /// </summary>
        public override T Clone<T>()
        {
            return new NMTStartupOptions( Name, Parent )
            {
                OptionAutoStart = OptionAutoStart,
                OptionSend = OptionSend
            } as T;
        }

        #endregion
    }

    /// <summary>
    /// Describes a SYNC service that either produces or consumes; CANID, CyclePeriod and
    /// SyncCounter are text parsed by GetODEntries, so they must hold valid numbers when it runs.
    /// </summary>
    public class SYNC : CommunicationObject
    {
        #region Properties

        /// <summary>
        /// Hexadecimal text, parsed with base 16, so "0x80" and "80" both give 128.
        /// </summary>
        public string CANID { get; set; }

        public bool Option29bit { get; set; }

        /// <summary>
        /// Decimal text that is scaled by 1000 and rounded before it is stored.
        /// </summary>
        public string CyclePeriod { get; set; }

        public string SyncCounter { get; set; }

        public bool DefaultCANIDChecked { get; set; }

        public bool CyclePeriodChecked { get; set; }

        public bool SyncCounterChecked { get; set; }

        /// <summary>
        /// Compared with the localized producer and consumer option texts to choose the role; it
        /// must not be null when GetODEntries runs.
        /// </summary>
        public string SyncOption { get; set; }

        #endregion

        #region Constructor

        public SYNC( string name, ICANOpenFeatureItem parent )
        {
            Name = name;
            Parent = parent;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Generate the OD entries for SYNC as a dictionary.
        /// </summary>        
        /// <returns>Dictionary of OD entries</returns>
        /// <example>
        ///                                     \                                                     /----------- value
        /// { OD_Index, ODEntryBuilder.Create(0x1F80).WithSubEntry(0, DataType.UNSIGNED32, 1, AccessType.RW).Create() }         
        /// </example>
        public override Dictionary<ushort, ODEntry> GetODEntries( )
        {
            var odEntry = new Dictionary<ushort, ODEntry>( );
            var entryCOBID = ( uint ) 0;
            var entryCyclePeriod = ( uint ) 0;
            var entrySyncCounter = ( uint ) 0;

            var nodeID_11bit = Convert.ToUInt32(CANID, 16);

            // An unchecked period is written back as "0", so the property itself changes and the
            // cycle entry becomes 0.
            if(!CyclePeriodChecked )
                CyclePeriod = "0";

            // double.Parse follows the current culture; "1.5" gives 1500 after scaling and
            // rounding.
            var cyclePeriod = ( uint ) Math.Round( double.Parse( CyclePeriod ) * 1000 );

            if (SyncOption.Equals(GeneralMethods.mResourceManager.GetString("OPTION_PRODUCER")))
            {
                // The producer COB-ID is the identifier plus bit 30, and also bit 29 for the
                // 29-bit option: 0x80 gives 0x40000080, or 0x60000080 with that option.
                // SyncCounter is parsed only when its box is checked.
                entryCOBID = Option29bit ? ( nodeID_11bit + ( 0x01 << 30 ) + ( 0x01 << 29 ) ) : ( nodeID_11bit + ( 0x01 << 30 ) );
                entryCyclePeriod = cyclePeriod;
                entrySyncCounter = (uint)( SyncCounterChecked ? uint.Parse( SyncCounter ) : 0 );
            }
            else if(SyncOption.Equals(GeneralMethods.mResourceManager.GetString("OPTION_CONSUMER")))
            {
                // The consumer COB-ID keeps bit 30 clear: 0x80 stays 0x80, or becomes 0x20000080
                // for the 29-bit option. The cycle period is forced to 0, and a checked counter
                // writes a fixed 2 without reading the SyncCounter text.
                entryCOBID = Option29bit ? ( nodeID_11bit + ( 0x01 << 29 ) ) : nodeID_11bit;
                entryCyclePeriod = 0;

                if (SyncCounterChecked)
                    entrySyncCounter = 2;
                else
                    entrySyncCounter = 0;
            }      

            // The three entries are written for either role, so a SyncOption that matches neither
            // role still produces them, all holding 0.
            ODEntryBuilder.Create( 0x1005, ObjectType.VAR )
                .WithSubEntry( 0, DataType.UNSIGNED32, entryCOBID, AccessType.RW )
                .AddTo( odEntry );

            ODEntryBuilder.Create( 0x1006, ObjectType.VAR )
                .WithSubEntry( 0, DataType.UNSIGNED32, entryCyclePeriod, AccessType.RW )
                .AddTo( odEntry );

            // The counter entry is one byte wide.
            ODEntryBuilder.Create( 0x1019, ObjectType.VAR )
                .WithSubEntry( 0, DataType.UNSIGNED8, entrySyncCounter, AccessType.RW )
                .AddTo( odEntry );
            return odEntry;
        }

        /// <summary>
        /// Copies every setting, including the check flags and the role text.
        /// </summary>
        public override T Clone<T>()
        {
            return new SYNC( Name, Parent )
            {
                CANID = CANID,
                Option29bit = Option29bit,
                CyclePeriod = CyclePeriod,
                SyncCounter = SyncCounter,
                DefaultCANIDChecked = DefaultCANIDChecked,
                CyclePeriodChecked = CyclePeriodChecked,
                SyncCounterChecked = SyncCounterChecked,
                SyncOption = SyncOption
            } as T;
        }
        #endregion
    }

    /// <summary>
    /// Combines a consumer list written to index 0x1016 with a producer time written to index
    /// 0x1017.
    /// </summary>
    public class Heartbeat : CommunicationObject
    {
        #region Properties

        public bool ProducerEnabled { get; set; }

        public bool ConsumerEnabled { get; set; }

        public UInt16 HeartbeatTime { get; set; }

        /// <summary>
        /// Must not be null when GetODEntries runs with ConsumerEnabled, or when Clone runs,
        /// because both read its count.
        /// </summary>
        public List<HeartbeatConsumerItem> ConsumerItems { get; set; }

        #endregion

        #region Constructor

        public Heartbeat( string name, ICANOpenFeatureItem parent )
        {
            Name = name;
            Parent = parent;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Generate the OD entries for Heartbeat as a dictionary.
        /// </summary>        
        /// <returns>Dictionary of OD entries</returns>
        /// <example>
        ///                                     \                                                     /----------- value
        /// { OD_Index, ODEntryBuilder.Create(0x1F80).WithSubEntry(0, DataType.UNSIGNED32, 1, AccessType.RW).Create() }         
        /// </example>
        public override Dictionary<ushort, ODEntry> GetODEntries( )
        {
            var odEntry = new Dictionary<ushort, ODEntry>( );

            var arrayBuilder = ODEntryBuilder.Create( 0x1016, ObjectType.ARRAY );            

            // Sub-entry 0 holds the number of entries that follow: the list size when consumers
            // are enabled, otherwise 1 for the single zero placeholder below.
            arrayBuilder.WithSubEntry(0, DataType.UNSIGNED8, (ConsumerEnabled? (uint)ConsumerItems.Count : 1 ), AccessType.CONST);

            if( !ConsumerEnabled)
            {
                arrayBuilder.WithSubEntry( 1, DataType.UNSIGNED32, 0, AccessType.RW);
            }
            else
            {
                // Sub-indices start at 1 to line up with the count in sub-entry 0; item i-1 feeds
                // sub-index i.
                for( byte i = 1; i <= ConsumerItems.Count; i++)
                {
                    HeartbeatConsumerItem item = ConsumerItems[i-1];
                    // The node ID goes into the upper 16 bits and the time into the lower 16: node
                    // 5 with time 1000 gives 0x000503E8.
                    arrayBuilder.WithSubEntry( i, DataType.UNSIGNED32, ( ( uint ) item.NodeID << 16 ) + item.HeartbeatTime, AccessType.RW);
                }
            }
            arrayBuilder.AddTo(odEntry);

            // The producer time is written only when the producer is enabled; otherwise the entry
            // is 0.
            ODEntryBuilder.Create( 0x1017, ObjectType.VAR )
                .WithSubEntry( 0, DataType.UNSIGNED16, ( ProducerEnabled ? ( uint ) HeartbeatTime : 0 ), AccessType.RW )
                .AddTo( odEntry );
            
            return odEntry;
        }

        public override T Clone<T>()
        {
            // Consumer items are cloned one by one so the copy shares no HeartbeatConsumerItem
            // instances; an empty list gives a fresh empty list.
            List<HeartbeatConsumerItem> copyConsumerItem = new List<HeartbeatConsumerItem>();
            if(ConsumerItems.Count() > 0)
            {
                copyConsumerItem = ConsumerItems.Select(ci => ci.Clone()).ToList();
            }
            return new Heartbeat( Name, Parent )
            {
                ProducerEnabled = ProducerEnabled,
                ConsumerEnabled = ConsumerEnabled,
                HeartbeatTime = HeartbeatTime,
                ConsumerItems = copyConsumerItem
            } as T;
        }

        #endregion
    }

    /// <summary>
    /// Holds the emergency producer settings and a list of consumed emergency identifiers, written
    /// to indices 0x1014, 0x1015 and 0x1028.
    /// </summary>
    public class Emergency : CommunicationObject
    {
        #region Properties

        public string CANID { get; set; }

        public bool Option29bit { get; set; }

        public bool DefaultCANIDChecked { get; set; }

        public bool ProducerEnabled { get; set; }

        public bool ConsumerEnabled { get; set; }

        public bool InhibitTimeChecked { get; set; }

        public string InhibitTime { get; set; }

        public List<EmergencyConsumerItem> ConsumerItems { get; set; }

        #endregion

        #region Constructor

        public Emergency( string name, ICANOpenFeatureItem parent )
        {
            Name = name;
            Parent = parent;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Generate the OD entries for Emergency as a dictionary.
        /// </summary>        
        /// <returns>Dictionary of OD entries</returns>
        /// <example>
        ///                                     \                                                     /----------- value
        /// { OD_Index, ODEntryBuilder.Create(0x1F80).WithSubEntry(0, DataType.UNSIGNED32, 1, AccessType.RW).Create() }         
        /// </example>
        public override Dictionary<ushort, ODEntry> GetODEntries( )
        {
            var odEntry = new Dictionary<ushort, ODEntry>( );

            // With the default identifier selected, CANID is overwritten with a value derived from
            // "0x80" and the device node ID; this needs a CANOpenFeature among the ancestors of
            // Parent.
            if (DefaultCANIDChecked)
            {
                CANID = CANopenStructure.GetNodeIdBasedCANID("0x80", Parent.GetParent<CANOpenFeature>().DeviceDescription.NodeID);
            }

            uint entry_COBID;
            uint entry_InhibitTime;

            // CANID is parsed even when the producer is off, so it must be valid hexadecimal in
            // every case.
            var nodeID_11bit = Convert.ToUInt32(CANID, 16);

            // An unchecked inhibit time is written back as "0" before parsing.
            if (!InhibitTimeChecked)
                InhibitTime = "0";

            // Parsed in the current culture, multiplied by 10 and rounded: "2.5" gives 25.
            var inhibitTime = (uint)Math.Round(double.Parse(InhibitTime) * 10);

            if( ProducerEnabled )
            {
                // The producer COB-ID is the identifier, plus bit 29 for the 29-bit option: 0x81
                // becomes 0x20000081 with that option.
                entry_COBID = Option29bit ? ( nodeID_11bit + ( 0x01 << 29 ) ) : nodeID_11bit;
                entry_InhibitTime = (uint) ( InhibitTimeChecked ? inhibitTime : 0 );
            }
            else
            {
                // Without a producer only bit 31 is set, giving 0x80000000, and the inhibit time
                // is 0.
                entry_COBID = ( 0x01u << 31 );
                entry_InhibitTime = 0;
            }

            var arrayBuilder = ODEntryBuilder.Create( 0x1028, ObjectType.ARRAY  );


            // Sub-entry 0 counts the consumer entries, or is 1 for the placeholder when consumers
            // are off.
            arrayBuilder.WithSubEntry( 0, DataType.UNSIGNED8, ( ConsumerEnabled ? ( uint )ConsumerItems.Count : 1 ), AccessType.CONST );

            if( !ConsumerEnabled)
            {
                // The placeholder consumer entry carries only bit 31.
                arrayBuilder.WithSubEntry( 1, DataType.UNSIGNED32, ( 0x01u << 31 ), AccessType.RW );
            }
            else
            {
                for( byte i = 1; i <= ConsumerItems.Count; i++)
                {
                    EmergencyConsumerItem item = ConsumerItems[i-1];
                    // Each consumer entry is built from the consumer's own identifier and 29-bit
                    // flag.
                    var consumerID = Convert.ToUInt32(item.CANID, 16);
                    // Each item's CANID must be valid hexadecimal: "0x100" with the 29-bit flag
                    // gives 0x20000100.
                    arrayBuilder.WithSubEntry( i, DataType.UNSIGNED32, ( item.Option29bit ? ( consumerID + ( 0x01 << 29 ) ) : consumerID ), AccessType.RW);
                }
            }

            ODEntryBuilder.Create( 0x1014, ObjectType.VAR )
                .WithSubEntry( 0, DataType.UNSIGNED32, entry_COBID, AccessType.RW )
                .AddTo( odEntry );

            ODEntryBuilder.Create( 0x1015, ObjectType.VAR )
                .WithSubEntry( 0, DataType.UNSIGNED16, entry_InhibitTime, AccessType.RW )
                .AddTo( odEntry );

            arrayBuilder.AddTo( odEntry );

            return odEntry;
        }

        public override T Clone<T>()
        {
            // Consumer items are cloned so the copy's list is independent; ConsumerItems must not
            // be null here.
            List<EmergencyConsumerItem> copyConsumerItem = new List<EmergencyConsumerItem>();
            if (ConsumerItems.Count() > 0)
            {
                copyConsumerItem = ConsumerItems.Select(ci => ci.Clone()).ToList();
            }
            return new Emergency( Name, Parent )
            {
                CANID = CANID,
                Option29bit = Option29bit,
                DefaultCANIDChecked = DefaultCANIDChecked,
                ProducerEnabled = ProducerEnabled,
                ConsumerEnabled = ConsumerEnabled,
                InhibitTimeChecked = InhibitTimeChecked,
                InhibitTime = InhibitTime,
                ConsumerItems = copyConsumerItem
            } as T;
        }

        #endregion
    }

    /// <summary>
    /// Configures the single COB-ID entry at 0x1012, whose bits depend on the producer or consumer
    /// role.
    /// </summary>
    public class Timestamp : CommunicationObject
    {
        #region Properties

        public string CANID { get; set; }

        public bool Option29bit { get; set; }

        public bool DefaultCANIDChecked { get; set; }

        public bool ProducerEnabled { get; set; }

        public bool ConsumerEnabled { get; set; }

        #endregion

        #region Constructor

        public Timestamp( string name, ICANOpenFeatureItem parent )
        {
            Name = name;
            Parent = parent;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Generate the OD entries for Timestamp as a dictionary.
        /// </summary>        
        /// <returns>Dictionary of OD entries</returns>
        /// <example>
        ///                                     \                                                     /----------- value
        /// { OD_Index, ODEntryBuilder.Create(0x1F80).WithSubEntry(0, DataType.UNSIGNED32, 1, AccessType.RW).Create() }         
        /// </example>
        public override Dictionary<ushort, ODEntry> GetODEntries( )
        {
            var odEntry = new Dictionary<ushort, ODEntry>( );

            uint entry_COBID = 0;

            // CANID is parsed even when neither role is enabled, so it must always hold valid
            // hexadecimal text.
            var nodeID_11bit = Convert.ToUInt32(CANID, 16);

            // The producer wins when both flags are set. A producer sets bit 30, a consumer sets
            // bit 31, and the 29-bit option adds bit 29: 0x100 gives 0x40000100 as producer and
            // 0x80000100 as consumer. With neither role the entry stays 0.
            if (ProducerEnabled)
                entry_COBID = Option29bit ? ( (0x01 << 30) + (0x01 << 29) + nodeID_11bit ) : ( (0x01 << 30) + nodeID_11bit );
            else if (ConsumerEnabled)
                entry_COBID = Option29bit ? ( ( 0x01u << 31 ) + ( 0x01 << 29 ) + nodeID_11bit ) : ( ( 0x01u << 31 ) + nodeID_11bit );


            ODEntryBuilder.Create( 0x1012, ObjectType.VAR )
                .WithSubEntry( 0, DataType.UNSIGNED32, entry_COBID, AccessType.RW )
                .AddTo( odEntry );

            return odEntry;
        }

        /// <summary>
        /// Copies all five settings into a new instance with the same name and parent.
        /// </summary>
        public override T Clone<T>()
        {
            return new Timestamp( Name, Parent )
            {
                CANID = CANID,
                Option29bit = Option29bit,
                DefaultCANIDChecked = DefaultCANIDChecked,
                ProducerEnabled = ProducerEnabled,
                ConsumerEnabled = ConsumerEnabled
            } as T;
        }

        #endregion
    }
}
