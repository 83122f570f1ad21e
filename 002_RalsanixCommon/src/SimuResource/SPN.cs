/*
 * Plain data for one SPN in a PGN's list. MemberwiseClone gives an independent copy because every
 * field is an int or a string.
 */
using System;

namespace Ralsanix.Common.SimuResource
{
    public class SPN : ICloneable
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public string StartBit { get; set; }
        public int Length { get; set; }
        public string Description { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
