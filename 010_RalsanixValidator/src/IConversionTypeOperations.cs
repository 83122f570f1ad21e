/*
 * Contract for converting the implementing operand to one of seven target types. No second operand
 * is taken. Each method returns the converted operand and may record a failed conversion in the
 * shared ValidationResult.
 */
using Ralsanix.Common.SimuResource;

namespace Ralsanix.Validator
{
    public interface IConversionTypeOperations
    {
        IOperand ANY_TO_BOOL(ref ValidationResult validationResult);

        IOperand ANY_TO_USINT(ref ValidationResult validationResult);

        IOperand ANY_TO_UINT(ref ValidationResult validationResult);

        IOperand ANY_TO_UDINT(ref ValidationResult validationResult);

        IOperand ANY_TO_SINT(ref ValidationResult validationResult);

        IOperand ANY_TO_INT(ref ValidationResult validationResult);

        IOperand ANY_TO_DINT(ref ValidationResult validationResult);
    }
}
