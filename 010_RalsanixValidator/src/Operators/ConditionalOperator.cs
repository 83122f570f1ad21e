/*
 * Unary operator for IF, ELSE, ELSIF and END_IF that rejects any right operand, validates the left
 * one and forwards to its IConditionalTypeOperations method, marking the result type as BOOL.
 */
using System;
using Ralsanix.Common;
using Ralsanix.Interfaces;
using Ralsanix.Validator.Operands;

namespace Ralsanix.Validator.Operators
{
    public class ConditionalOperator : Operator
    {
        public ConditionalOperator(char cOperator) : base(cOperator)
        {
        }

        public ConditionalOperator(string szOperator) : base(szOperator)
        {
            // Unlike the char constructor, this one sets the CONDITIONAL category and the Unary
            // formula type.
            OperatorType = Interfaces.OperatorType.CONDITIONAL;
            OperatorFormulaType = OperatorFormulaType.Unary;
        }

        public override IOperand Eval(IOperand lhs, IOperand rhs, ref ValidationResult validationResult)
        {
            // A non-null rhs is an error for these unary keywords: the result is marked invalid
            // and null returned before OperandHelper runs.
            if (rhs != null)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID"), m_szOperator));
                return null;
            }

            if (OperandHelper.IsValidOperand(this, lhs, rhs, ref validationResult))
            {
                // Each keyword sets Type to BOOL before calling the left operand, so Type is BOOL
                // even when that call returns null.
                switch (m_szOperator)
                {
                    case "IF":
                        Type = Interfaces.VarDataType.BOOL;
                        return ((IConditionalTypeOperations)lhs).IF(ref validationResult);

                    case "ELSE":
                        Type = Interfaces.VarDataType.BOOL;
                        return ((IConditionalTypeOperations)lhs).ELSE(ref validationResult);

                    case "ELSIF":
                        Type = Interfaces.VarDataType.BOOL;
                        return ((IConditionalTypeOperations)lhs).ELSIF(ref validationResult);

                    case "END_IF":
                        Type = Interfaces.VarDataType.BOOL;
                        return ((IConditionalTypeOperations)lhs).END_IF(ref validationResult);

                    // Any other text, such as lowercase "if", records an unsupported-operation
                    // error naming the operator.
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
