using System;
using System.Text;
using Ralsanix.Common;
using Ralsanix.Interfaces;
using Ralsanix.Validator.Operands;

namespace Ralsanix.Validator.Operators
{
    /// <summary>
    /// Logical Operator that contains nested logical operand that impliments logical operations.
    /// ex.
    /// ILogicalOperations interface has many functions AND, OR, NOT and XOR.
    /// The class will just query the functions using a switch statement depending on the operator information.
    /// </summary>
    public class LogicalOperator : Operator
    {
        public LogicalOperator(char cOperator) : base(cOperator)
        {
        }

        public LogicalOperator(string szOperator) : base(szOperator)
        {
            OperatorType = Interfaces.OperatorType.LOGICAL;
            // NOT is marked unary through the resource string OPERATOR_NOT, while Eval matches the
            // literal "NOT". Both must agree for NOT to be treated as unary.
            if (szOperator.Equals(mResourceManager.GetString("OPERATOR_NOT")))
            {
                OperatorFormulaType = OperatorFormulaType.Unary;
            }
        }

        public override IOperand Eval(IOperand lhs, IOperand rhs, ref ValidationResult validationResult)
        {
            if (OperandHelper.IsValidOperand(this, lhs, rhs, ref validationResult))
            {
                // Type follows the left operand. It is assigned before the switch, so an
                // unsupported symbol still changes it.
                Type = ((Operand)lhs).OperandType;

                switch (m_szOperator)
                {
                    case "AND":
                        return ((ILogicalOperations)lhs).AND(rhs, ref validationResult);

                    case "OR":
                        return ((ILogicalOperations)lhs).OR(rhs, ref validationResult);

                    case "NOT":
                        // Unlike the conditional and conversion operators, no rhs check happens
                        // here, so rhs reaches NOT as given.
                        return ((ILogicalOperations)lhs).NOT(rhs, ref validationResult);

                    case "XOR":
                        return ((ILogicalOperations)lhs).XOR(rhs, ref validationResult);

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
