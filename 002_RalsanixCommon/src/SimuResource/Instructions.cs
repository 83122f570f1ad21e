/*
 * Holds the inputs of one encoded instruction: type and data type IDs, a format, a value and a
 * row. VariableEncoding builds one from a variable's class, type and local index.
 */
namespace Ralsanix.Common.SimuResource
{
    public class  Instructions
    {
        public int InstructionTypeID
        {
            get;
            set;
        }

        public int DataTypeID
        {
            get;
            set;
        }

        public InstructionFormatType XFType
        {
            get;
            set;
        }

        public object Value
        {
            get;
            set;
        }
        public int rowNumber
        {
            get;
            set;
        }
    }
}
