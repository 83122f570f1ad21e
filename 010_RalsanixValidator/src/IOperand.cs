namespace Ralsanix.Validator
{
    /// <summary>
    /// Marks a value that operators work on; every implementation derives from Operand, which
    /// callers cast to.
    /// </summary>
    public interface IOperand
    {
    }
}
