/*
 * Contract for the six comparisons between the implementing operand and rhs. Each returns an
 * operand that stands for the outcome, not a raw bool. Problems such as mismatched types are
 * written into the ValidationResult, which is shared by ref.
 */
using Ralsanix.Common.SimuResource;

namespace Ralsanix.Validator
{
    public interface IComparisonOperations
    {
        IOperand EqualTo(IOperand rhs, ref ValidationResult validationResult);

        IOperand NotEqualTo(IOperand rhs, ref ValidationResult validationResult);

        IOperand LessThan(IOperand rhs, ref ValidationResult validationResult);

        IOperand LessThanOrEqualTo(IOperand rhs, ref ValidationResult validationResult);

        IOperand GreaterThan(IOperand rhs, ref ValidationResult validationResult);

        IOperand GreaterThanOrEqualTo(IOperand rhs, ref ValidationResult validationResult);
    }
}
