/*
 * Unary conversion operator mapping each ANY_TO_ keyword to the matching IConversionTypeOperations
 * call on the left operand. It first rejects a right operand, then validates through
 * OperandHelper, and sets Type to the target type before the conversion runs, so Type reflects the
 * requested result rather than the input type. Any failure along the way returns null.
 */
using System;
using System.Text;
using Ralsanix.Common;
using Ralsanix.Interfaces;
using Ralsanix.Validator.Operands;

namespace Ralsanix.Validator.Operators
{
    public class ConversionTypeOperator : Operator
    {
        public ConversionTypeOperator(char cOperator) : base(cOperator)
        {
        }

        public ConversionTypeOperator(string szOperator) : base(szOperator)
        {
            // Only this string constructor sets CONVERSION and Unary; an instance built from a
            // char keeps the base defaults.
            OperatorType = Interfaces.OperatorType.CONVERSION;
            OperatorFormulaType = OperatorFormulaType.Unary;
        }

        public override IOperand Eval(IOperand lhs, IOperand rhs, ref ValidationResult validationResult)
        {
            // Passing a second operand marks the result invalid with an invalid-argument error
            // naming the operator.
            if (rhs != null)
            {
                //unary functions require that only one operand
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), m_szOperator));
                return null;
            }

            if (OperandHelper.IsValidOperand(this, lhs, rhs, ref validationResult))
            {
                switch (m_szOperator)
                {
                    // Only BOOL and the signed and unsigned integer widths are targets; for
                    // example ANY_TO_UINT sets Type to UINT and returns the left operand's
                    // ANY_TO_UINT result.
                    case "ANY_TO_BOOL":
                        Type = Interfaces.VarDataType.BOOL;
                        return ((IConversionTypeOperations)lhs).ANY_TO_BOOL(ref validationResult);

                    case "ANY_TO_USINT":
                        Type = Interfaces.VarDataType.USINT;
                        return ((IConversionTypeOperations)lhs).ANY_TO_USINT(ref validationResult);

                    case "ANY_TO_UINT":
                        Type = Interfaces.VarDataType.UINT;
                        return ((IConversionTypeOperations)lhs).ANY_TO_UINT(ref validationResult);

                    case "ANY_TO_UDINT":
                        Type = Interfaces.VarDataType.UDINT;
                        return ((IConversionTypeOperations)lhs).ANY_TO_UDINT(ref validationResult);

                    case "ANY_TO_SINT":
                        Type = Interfaces.VarDataType.SINT;
                        return ((IConversionTypeOperations)lhs).ANY_TO_SINT(ref validationResult);

                    case "ANY_TO_INT":
                        Type = Interfaces.VarDataType.INT;
                        return ((IConversionTypeOperations)lhs).ANY_TO_INT(ref validationResult);

                    case "ANY_TO_DINT":
                        Type = Interfaces.VarDataType.DINT;
                        return ((IConversionTypeOperations)lhs).ANY_TO_DINT(ref validationResult);

                    // Names outside this list, including other ANY_TO_ forms, fall here and record
                    // an unsupported-operation error.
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
