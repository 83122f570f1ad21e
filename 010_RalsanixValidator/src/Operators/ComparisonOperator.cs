/*
 * Binary comparison operator that checks its two operands through OperandHelper, then hands the
 * work to the left operand's IComparisonOperations method chosen by the operator text, returning
 * that method's result or null on failure.
 */
using System;
using System.Text;
using Ralsanix.Common;
using Ralsanix.Interfaces;
using Ralsanix.Validator.Operands;

namespace Ralsanix.Validator.Operators
{
    public class ComparisonOperator : Operator
    {
        public ComparisonOperator(char cOperator) : base(cOperator)
        {
        }

        public ComparisonOperator(string szOperator) : base(szOperator)
        {
            // Only this string constructor sets the COMPARISON category; the char constructor
            // leaves OperatorType at its default.
            OperatorType = Interfaces.OperatorType.COMPARISON;
        }

        public override IOperand Eval(IOperand lhs, IOperand rhs, ref ValidationResult validationResult)
        {
            if (OperandHelper.IsValidOperand(this, lhs, rhs, ref validationResult))
            {
                // The left operand must be both an Operand and an IComparisonOperations; its type
                // becomes this operator's Type before dispatch.
                Type = ((Operand)lhs).OperandType;

                // Matching is exact and case-sensitive, so "==" or "!=" falls to the default
                // branch.
                switch (m_szOperator)
                {
                    case "=":
                        return ((IComparisonOperations)lhs).EqualTo(rhs, ref validationResult);

                    case "<>":
                        return ((IComparisonOperations)lhs).NotEqualTo(rhs, ref validationResult);

                    case "<":
                        return ((IComparisonOperations)lhs).LessThan(rhs, ref validationResult);

                    case "<=":
                        return ((IComparisonOperations)lhs).LessThanOrEqualTo(rhs, ref validationResult);

                    case ">":
                        return ((IComparisonOperations)lhs).GreaterThan(rhs, ref validationResult);

                    case ">=":
                        return ((IComparisonOperations)lhs).GreaterThanOrEqualTo(rhs, ref validationResult);

                    default:
                        validationResult.Isvalid = false;
                        validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_UNSUPPORTED_OPERATION"), m_szOperator));
                        break;
                }
            }

            // Null is returned both when operand validation fails and for unknown operator text.
            return null;
        }
    }
}
