/*
 * One variable mapped into a Profinet packet: a bit-addressed start position, a length, a Rev
 * flag, a data type name, a variable name and a description. Defaults are position 0.0, length 1
 * and type REAL. Clone rebuilds the ByteBit from its string form, so the copy does not share the
 * position object.
 */
using Ralsanix.Common.Infrastructure;

namespace Ralsanix.Common.SimuResource.Profinet
{
    public class ProfinetVar : BaseEntity, MappingVariable
    {
        public ByteBit StartPosition { get; set; } = new ByteBit("0.0");
        public uint Length { get; set; } = 1;
        public bool Rev { get; set; }

        public string DataType { get; set; } = Interfaces.VarDataType.REAL.ToString();

        public string Variable { get; set; }
        public string Description { get; set; }

        public object Clone()
        {
            return new ProfinetVar
            {
                StartPosition = new ByteBit(StartPosition.StringValue),
                Length = this.Length,
                Rev = this.Rev,
                DataType = this.DataType,
                Variable = this.Variable,
                Description = this.Description,
            };
        }
    }
}
