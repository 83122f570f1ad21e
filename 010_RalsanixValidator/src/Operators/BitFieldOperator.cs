/*
 * Validates the unary bit-access operator ".", which turns its single operand into a BOOL through
 * ANY_TO_BOOL.
 */
using Ralsanix.Interfaces;
using Ralsanix.Validator.Operands;

namespace Ralsanix.Validator.Operators
{
    public class BitFieldOperator : Operator
    {
        public BitFieldOperator(char cOperator) : base(cOperator)
        {
        }

        public BitFieldOperator(string szOperator) : base(szOperator)
        {
            this.OperatorType = OperatorType.BitfieldOperator;
        }

        public override IOperand Eval(IOperand lhs, IOperand rhs, ref ValidationResult validationResult)
        {            
            // This operator takes only a left operand, so a non-null rhs is reported as an invalid
            // argument before the operand check runs.
            if (rhs != null)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), m_szOperator));
                return null;
            }

            if (OperandHelper.IsValidOperand(this, lhs, rhs, ref validationResult))
            {
                switch (m_szOperator)
                {
                    case ".":
                        // Unlike the arithmetic and assignment operators, this one fixes the
                        // result type to BOOL instead of copying it from lhs.
                        Type = VarDataType.BOOL;
                        return ((IConversionTypeOperations)lhs).ANY_TO_BOOL(ref validationResult);
                    default:
                        validationResult.Isvalid = false;
                        validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_UNSUPPORTED_OPERATION"), m_szOperator));
                        return null;
                }

            }
            // A failed operand check leaves its errors in validationResult and returns null.
            return null;
        }
    }
}
