/*
 * Contract for the logical operators on the implementing operand. All four take an rhs, including
 * NOT. Errors go into the shared result.
 */
using Ralsanix.Common.SimuResource;

namespace Ralsanix.Validator
{
    public interface ILogicalOperations
    {
        IOperand OR(IOperand rhs, ref ValidationResult validationResult);

        IOperand AND(IOperand rhs, ref ValidationResult validationResult);

        IOperand XOR(IOperand rhs, ref ValidationResult validationResult);

        IOperand NOT(IOperand rhs, ref ValidationResult validationResult);
    }
}
