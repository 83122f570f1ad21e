/*
 * Shift and rotate operations that each take a right-hand operand and a validation result passed
 * by reference, and return an operand.
 */
namespace Ralsanix.Validator
{
    public interface IShiftAndRotateOperations
    {
        IOperand SHL(IOperand rhs, ref ValidationResult validationResult);
        IOperand SHR(IOperand rhs, ref ValidationResult validationResult);
        IOperand ROL(IOperand rhs, ref ValidationResult validationResult);
        IOperand ROR(IOperand rhs, ref ValidationResult validationResult);
    }
}
