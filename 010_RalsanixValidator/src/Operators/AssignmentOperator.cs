/*
 * Validates the := assignment. It checks the operand pair with OperandHelper, takes the result
 * type from the left operand, and lets that operand perform AssignTo with the right one.
 */
using Ralsanix.Interfaces;
using Ralsanix.Validator.Operands;
using System;

namespace Ralsanix.Validator.Operators
{
    public class AssignmentOperator : Operator
    {
        public AssignmentOperator(char cOperator) : base(cOperator)
        {
        }

        public AssignmentOperator(string szOperator) : base(szOperator)
        {
            this.OperatorType = OperatorType.AssignmentOperator;
        }

        public override IOperand Eval(IOperand lhs, IOperand rhs, ref ValidationResult validationResult)
        {
            if (OperandHelper.IsValidOperand(this, lhs, rhs, ref validationResult))
            {
                Type = ((Operand)lhs).OperandType;
                switch (m_szOperator)
                {
                    case ":=":
                        return ((IAssignmentOperations)lhs).AssignTo(rhs, ref validationResult);
                    // Any other symbol marks the result invalid, names the operator in the message
                    // and returns null, as a failed operand check also does.
                    default:
                        validationResult.Isvalid = false;
                        validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_UNSUPPORTED_OPERATION"), m_szOperator));
                        return null;
                }
            }
            return null;
        }
    }
}
