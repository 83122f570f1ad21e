using System.Reflection;
using System.Resources;
using Ralsanix.Common;
using Ralsanix.Interfaces;

namespace Ralsanix.Validator.Operators
{
    /// <summary>
    /// The Operator class is a base class defining the node type.
    /// </summary>
    public abstract class Operator : IOperator
    {
        /// <summary>
        /// value of operator.
        /// </summary>
        protected string m_szOperator = "";

        /// <summary>
        /// Each operator instance creates its own ResourceManager. Error texts and OPERATOR_NOT are
        /// read from this resource.
        /// </summary>
        protected ResourceManager mResourceManager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());

        public OperatorFormulaType OperatorFormulaType;

        /// <summary>
        /// Constructor that accepts a char operator.
        /// </summary>
        /// <param name="cOperator"></param>
        public Operator(char cOperator)
        {
            // Yields a one-character symbol, e.g. '<' becomes "<". Two-character symbols such as
            // "<=" need the string constructor.
            m_szOperator = new string(cOperator, 1);
        }

        /// <summary>
        /// Constructor that accepts a string operator.
        /// </summary>
        /// <param name="szOperator"></param>
        public Operator(string szOperator)
        {
            m_szOperator = szOperator;
        }

        public string Value
        {
            get
            {
                return m_szOperator;
            }

            // Changing Value changes which case Eval selects, but not the OperatorType or
            // OperatorFormulaType set at construction.
            set
            {
                m_szOperator = value;
            }
        }

        public OperatorType OperatorType { get; set; }

        public VarDataType Type { get; set; }

        public int Index { get; set; }

        public abstract IOperand Eval(IOperand lhs, IOperand rhs, ref ValidationResult validationResult);

        public override string ToString()
        {
            return m_szOperator;
        }
    }
}
