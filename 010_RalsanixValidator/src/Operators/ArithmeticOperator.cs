/*
 * Validates the binary arithmetic operators +, -, *, / and MOD by first checking the operand pair
 * with OperandHelper and then delegating the operation itself to the left operand.
 */
using Ralsanix.Interfaces;
using Ralsanix.Validator.Operands;

namespace Ralsanix.Validator.Operators
{
    public class ArithmeticOperator : Operator
    {
        internal readonly VarDataType[] SupportedTypeArray;

        public ArithmeticOperator(string szOperator) : base(szOperator)
        {
            OperatorType = OperatorType.HomogeneousOperator;
        }

        public override IOperand Eval(IOperand lhs, IOperand rhs, ref ValidationResult validationResult)
        {
            if (OperandHelper.IsValidOperand(this, lhs, rhs, ref validationResult))
            {
                // The result type is taken from the left operand before dispatch, so it is set
                // even if the chosen operation later fails.
                Type = ((Operand)lhs).OperandType;

                // Dispatch assumes lhs is an Operand that implements IArithmeticOperations. Any
                // other symbol is recorded as an unsupported-operation error and yields null.
                switch (m_szOperator)
                {
                    case "+":
                        return ((IArithmeticOperations)lhs).Plus(rhs, ref validationResult);

                    case "-":
                        return ((IArithmeticOperations)lhs).Minus(rhs, ref validationResult);

                    case "*":
                        return ((IArithmeticOperations)lhs).Multiply(rhs, ref validationResult);

                    case "/":
                        return ((IArithmeticOperations)lhs).Divide(rhs, ref validationResult);

                    case "MOD":
                        return ((IArithmeticOperations)lhs).Modulo(rhs, ref validationResult);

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
