/*
 * Operand for boolean variables that adds nothing to the base Operand beyond two constructors and
 * a string form; both constructors forward straight to the base, with or without an initial value.
 */
using Ralsanix.Common;
using Ralsanix.Interfaces;

namespace Ralsanix.Validator.Operands
{
    public class BoolOperand : Operand
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="szVarName">Variable Name</param>
        /// <param name="varValue">An object value</param>
        public BoolOperand(string szVarName, object varValue)
            : base(szVarName, varValue)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="szVarName">Variable Name</param>
        public BoolOperand(string szVarName)
            : base(szVarName)
        {
        }

        #endregion Constructors

        public override string ToString()
        {
            // An operand whose type is still NONE prints as an empty string instead of its value.
            if (OperandType != VarDataType.NONE)
            {
                return Value.ToString();
            }

            return string.Empty;
        }
    }
}
