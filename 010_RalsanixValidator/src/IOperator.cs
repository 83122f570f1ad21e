/*
 * Single entry point for an operator: it evaluates lhs and rhs into a result operand and records
 * errors in the shared result.
 */
using Ralsanix.Common.SimuResource;
using Ralsanix.Interfaces;

namespace Ralsanix.Validator
{
    public interface IOperator
    {
        IOperand Eval(IOperand lhs, IOperand rhs, ref ValidationResult validationResult);
    }
}
