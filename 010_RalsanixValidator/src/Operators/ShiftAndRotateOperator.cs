/*
 * Binary shift and rotate operator: after OperandHelper accepts both operands, SHL, SHR, ROL or
 * ROR is forwarded to the left operand's IShiftAndRotateOperations method, passing the right
 * operand along.
 */
using System;
using System.Text;
using Ralsanix.Common;
using Ralsanix.Interfaces;
using Ralsanix.Validator.Operands;

namespace Ralsanix.Validator.Operators
{
    public class ShiftAndRotateOperator : Operator
    {
        public ShiftAndRotateOperator(char cOperator) : base(cOperator)
        {
        }

        public ShiftAndRotateOperator(string szOperator) : base(szOperator)
        {
            // The char constructor does not set this category.
            OperatorType = Interfaces.OperatorType.SHIFTANDROTATE;
        }

        public override IOperand Eval(IOperand lhs, IOperand rhs, ref ValidationResult validationResult)
        {
            if (OperandHelper.IsValidOperand(this, lhs, rhs, ref validationResult))
            {
                // The result type is taken from the left operand, which must be an Operand, before
                // the operation runs.
                Type = ((Operand)lhs).OperandType;

                switch (m_szOperator)
                {
                    case "SHL":
                        return ((IShiftAndRotateOperations)lhs).SHL(rhs, ref validationResult);

                    case "SHR":
                        return ((IShiftAndRotateOperations)lhs).SHR(rhs, ref validationResult);

                    case "ROL":
                        return ((IShiftAndRotateOperations)lhs).ROL(rhs, ref validationResult);

                    case "ROR":
                        return ((IShiftAndRotateOperations)lhs).ROR(rhs, ref validationResult);

                    // Unknown text is reported as unsupported; like failed validation, this path
                    // returns null.
                    default:
                        validationResult.Isvalid = false;
                        validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_UNSUPPORTED_OPERATION"), m_szOperator));
                        break;
                }
            }

            return null;
        }
    }
}
