/*
 * Describes a CANopen data object: its number, CAN ID, DLC, transmission settings and the list of
 * variables mapped into it. Helpers pack each variable into a 32-bit mapping value and write the
 * values as sub-entries through an object-dictionary entry builder. The mapping sub-index for each
 * variable object comes from a static counter shared by every instance. Call ResetSubIndexCounters
 * before a build so numbering starts at 1 again.
 */
using System;
using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource.CANOpen
{
    using Ralsanix.Common.Infrastructure;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    public abstract class CO_DataObject : CommunicationObject
    {
        private string mName { get; set; }
        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                if (value == mName) return;
                mName = value;
                NotifyPropertyChange("Name");
                // DisplayName in CommunicationObject is derived from Name, so a rename also raises
                // a notification for DisplayName.
                UpdateDisplayName();
            }
        }
        public uint Number { get; set; }
        public string Description { get; set; }
        public string CANID { get; set; }

        public bool Option29bit { get; set; }
        public byte DLC { get; set; }
        public string TransmissionType { get; set; }
        public byte TransTypeVal { get; set; }
        public List<CANOpenVar> CANOpenVars { get; set; }

        public void UpdateDisplayName()
        {
            this.NotifyPropertyChange("DisplayName");
        }

        /// <summary>
        /// Parses Object as hex and packs it into bits 31..16, puts the sub-index in bits 15..8,
        /// and ORs Size into the low bits unshifted. Size must therefore fit in 8 bits. Example:
        /// Object "6000", subIndex 2, Size 8 gives 0x60000208.
        /// </summary>
        public uint CreateMappingValue(CANOpenVar canOpenVar, byte subIndex)
        {
            uint index = Convert.ToUInt32(canOpenVar.Object, 16);
            uint dataLength = canOpenVar.Size;
            return index << 16 | ((uint)subIndex) << 8 | dataLength;
        }

        /// <summary>
        /// Static and shared by all data objects; it is cleared before each record build, so
        /// sub-index counts run across the data objects of one build only.
        /// </summary>
        private static readonly Dictionary<string, byte> subIndexCounters = new Dictionary<string, byte>();

        internal static void ResetSubIndexCounters() => subIndexCounters.Clear();

        /// <summary>
        /// Writes sub-entries 1..numberOfVars from the first numberOfVars variables, so the list
        /// must hold at least that many.
        /// </summary>
        public void AddMappingSubEntries(ODEntryBuilder mappings, uint numberOfVars, IList<CANOpenVar> CANOpenVars)
        {
            for (byte i = 1; i <= numberOfVars; i++)
            {
                CANOpenVar canOpenVar = CANOpenVars[i - 1];
                string internedKey = string.Intern(canOpenVar.Object);
                // The first variable seen for an object gets counter value 1, and each later one
                // gets the next value, counted across all data objects since the last reset.
                // Example: two variables for "6000" get 1 and 2.
                if (!subIndexCounters.TryGetValue(internedKey, out byte sub))
                {
                    sub = 1;
                }
                else
                {
                    sub++;
                }
                subIndexCounters[internedKey] = sub;
                uint mappingValue = CreateMappingValue(canOpenVar, sub);
                // The entry's own sub-index is the position i in this mapping, while the packed
                // value carries the per-object counter; the two differ once an object repeats.
                mappings.WithSubEntry(i, DataType.UNSIGNED32, mappingValue, AccessType.CONST);
            }
        }
    }
}
