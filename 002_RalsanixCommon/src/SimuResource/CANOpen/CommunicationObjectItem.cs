/*
 * Small value holders for heartbeat consumer entries, emergency consumer entries and mapped
 * variables; each Clone copies the fields into a new instance.
 */
using System;
using Ralsanix.Common.Infrastructure;

namespace Ralsanix.Common.SimuResource.CANOpen
{
    public class HeartbeatConsumerItem : BaseEntity
    {
        /// <summary>
        /// Heartbeat packs this value into the upper 16 bits of a 0x1016 sub-entry.
        /// </summary>
        public byte NodeID { get; set; }
        public UInt16 HeartbeatTime { get; set; }

        public HeartbeatConsumerItem Clone()
        {
            return new HeartbeatConsumerItem() { NodeID = NodeID, HeartbeatTime = HeartbeatTime };
        }
    }

    public class EmergencyConsumerItem : BaseEntity
    {
        public string CANID { get; set; }
        public bool Option29bit { get; set; }

        public EmergencyConsumerItem Clone()
        {
            return new EmergencyConsumerItem() { CANID = CANID, Option29bit = Option29bit };
        }
    }

    public class CANOpenVar : BaseEntity
    {
        private UInt32 mSize = ( UInt32 ) 1;

        /// <summary>
        /// Size starts at 1 and raises a change notification only when the new value differs.
        /// </summary>
        public UInt32 Size
        {
            get
            {
                return mSize;
            }
            set
            {
                if( value == mSize )
                    return;

                mSize = value;
                NotifyPropertyChange( nameof( Size ) );
            }
        }
        /// <summary>
        /// Defaults to the member name of VarDataType.BOOLEAN, stored as text.
        /// </summary>
        public string DataType { get; set; } = Interfaces.VarDataType.BOOLEAN.ToString();
        public string Variable { get; set; }
        public string Description { get; set; }
        public string Object { get; set; }

        public CANOpenVar Clone()
        {
            return new CANOpenVar() {
                Size = Size,
                DataType = DataType,
                Variable = Variable,
                Description = Description,
                Object = Object
            };
        }
    }
}
