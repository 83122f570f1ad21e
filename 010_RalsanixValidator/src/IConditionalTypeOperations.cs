/*
 * The IF, ELSE, ELSIF and END_IF steps take no right operand. Each returns an operand and may
 * record errors in the shared result.
 */
using Ralsanix.Common.SimuResource;

namespace Ralsanix.Validator
{
    public interface IConditionalTypeOperations
    {
        IOperand IF(ref ValidationResult validationResult);

        IOperand ELSE(ref ValidationResult validationResult);

        IOperand ELSIF(ref ValidationResult validationResult);

        IOperand END_IF(ref ValidationResult validationResult);
    }
}
