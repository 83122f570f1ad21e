/*
 * Names the two operator formula kinds: binary and unary.
 */
namespace Ralsanix.Validator
{
    public enum OperatorFormulaType
    {
        Binary,
        Unary
    }
}
