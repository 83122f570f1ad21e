/*
 * Contract for arithmetic on the implementing operand. Each method combines it with rhs and
 * returns the resulting operand. validationResult is passed by ref so errors are recorded in the
 * caller's result.
 */
using Ralsanix.Common.SimuResource;
using Ralsanix.Validator.Operators;

namespace Ralsanix.Validator
{
    public interface IArithmeticOperations
    {
        IOperand Plus(IOperand rhs, ref ValidationResult validationResult);

        IOperand Minus(IOperand rhs, ref ValidationResult validationResult);

        IOperand Multiply(IOperand rhs, ref ValidationResult validationResult);

        IOperand Divide(IOperand rhs, ref ValidationResult validationResult);

        IOperand Modulo(IOperand rhs, ref ValidationResult validationResult);
    }
}
