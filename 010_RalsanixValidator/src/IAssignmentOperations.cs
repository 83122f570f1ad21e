using Ralsanix.Common.SimuResource;
using Ralsanix.Validator.Operators;

namespace Ralsanix.Validator
{
    /// <summary>
    /// Contract for assigning rhs to the implementing operand. Errors are recorded in the caller's
    /// validationResult.
    /// </summary>
    public interface IAssignmentOperations
    {
        IOperand AssignTo(IOperand rhs, ref ValidationResult validationResult);
    }
}
