/*
 * Validates a whole Program, passed by ref, and returns the collected ValidationResult.
 */
using Ralsanix.Common.SimuResource;

namespace Ralsanix.Validator
{
    public interface IFileValidator
    {
        ValidationResult Validatefile(ref Program programfile);
    }
}
