/*
 * TeleVar describes one variable's place in a telegram, with defaults of start 0.0, length 1 and
 * type BYTE. RFTeleMappingStructure turns a list of them into table-row bytes through
 * SimuTools.MapVariables.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using Ralsanix.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanix.Common.SimuResource
{
    public class TeleVar : BaseEntity, MappingVariable
    {
        public ByteBit StartPosition { get; set; } = new ByteBit("0.0");
        public uint Length { get; set; } = 1;
        public bool Rev { get; set; }
        public string DataType { get; set; } = VarDataType.BYTE.ToString();
        public string Variable { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// StartPosition is rebuilt from its string value, so the copy does not share the source's
        /// ByteBit.
        /// </summary>
        public object Clone()
        {
            return  new TeleVar
            {
                StartPosition = new ByteBit(StartPosition.StringValue),
                Length = Length,
                Rev = Rev,
                DataType = DataType,
                Variable = Variable,
                Description = Description
            };
        }
    }

    internal static class RFTeleMappingStructure
    {
        public static byte[] MapVariables(List<TeleVar> teleVars)
        {
            return SimuTools.MapVariables(teleVars.Cast<MappingVariable>().ToList());
        }
    }
}
