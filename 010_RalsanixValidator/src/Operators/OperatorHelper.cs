using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;

namespace Ralsanix.Validator.Operators
{
    /// <summary>
    /// Recognises operator strings, creates the operator object for each and compares their
    /// precedence. The precedence table is the one of SimuGeneralMethods.OperatorPrecedence, held
    /// here so tokenizing needs no simulator state.
    /// </summary>
    public static class OperatorHelper
    {
        static readonly ResourceManager mResourceManager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());

        static readonly Dictionary<string, short> OperatorPrecedence = new Dictionary<string, short>
        {
            { ":=", 1 }, { "OR", 2 }, { "XOR", 3 }, { "AND", 4 },
            { "<>", 5 }, { "=", 6 }, { "<", 7 }, { "<=", 8 }, { ">", 9 }, { ">=", 10 },
            { "+", 11 }, { "-", 11 }, { "*", 13 }, { "/", 13 }, { "MOD", 13 },
            { "NOT", 16 }, { ",", 17 }, { "SHL", 18 }, { "SHR", 19 }, { "ROL", 20 }, { "ROR", 21 },
            { "ANY_TO_BOOL", 22 }, { "ANY_TO_USINT", 23 }, { "ANY_TO_BYTE", 23 }, { "ANY_TO_UINT", 24 }, { "ANY_TO_WORD", 24 },
            { "ANY_TO_UDINT", 25 }, { "ANY_TO_DWORD", 25 }, { "ANY_TO_SINT", 26 }, { "ANY_TO_INT", 27 }, { "ANY_TO_DINT", 28 },
            { "(", 29 }, { ")", 30 }, { ".", 31 }, { "IF", 32 }, { "ELSE", 33 }, { "ELSIF", 34 }, { "END_IF", 35 },
        };

        /// <summary>
        /// Operators by the expression type that uses them. The expression type values share bits,
        /// so a combined type such as the tokenizer's default takes every group.
        /// </summary>
        static readonly (ExpressionType Type, string[] Operators)[] OperatorGroups =
        {
            (ExpressionType.ET_ASSIGNMENT, new[] { Constants.ASSIGN }),
            (ExpressionType.ET_ARITHMETIC, new[] { Constants.PLUS, Constants.MINUS, Constants.MULTIPLY, Constants.DIVIDE, Constants.MOD }),
            (ExpressionType.ET_COMPARISON, new[] { Constants.NOT_EQUALS, Constants.EQUALS, Constants.LESSTHAN, Constants.LESSTHAN_EQUAL, Constants.GREATERTHAN, Constants.GREATERTHAN_EQUALS }),
            (ExpressionType.ET_LOGICAL, new[] { Constants.OR, Constants.XOR, Constants.AND, Constants.NOT }),
            (ExpressionType.ET_SHIFT_ROTATION, new[] { Constants.SHL, Constants.SHR, Constants.ROL, Constants.ROR }),
            (ExpressionType.ET_TYPE_CONVERSION, new[] { Constants.ANY_BOOL, Constants.ANY_USINT, Constants.ANY_BYTE, Constants.ANY_UINT, Constants.ANY_WORD, Constants.ANY_UDINT, Constants.ANY_DWORD, Constants.ANY_SINT, Constants.ANY_INT, Constants.ANY_DINT }),
            (ExpressionType.ET_BIT, new[] { Constants.Dot }),
            (ExpressionType.ET_CONDITIONAL, new[] { Constants.IF, Constants.ELSE, Constants.ELSIF, Constants.END_IF }),
        };

        public static bool IsOperator(string token)
        {
            return OperatorPrecedence.ContainsKey(token);
        }

        public static bool IsHigherPrecOperator(string op, string stackTop)
        {
            return OperatorPrecedence[op] > OperatorPrecedence[stackTop];
        }

        public static bool IsLowerPrecOperator(string op, string stackTop)
        {
            return OperatorPrecedence[op] < OperatorPrecedence[stackTop];
        }

        public static bool IsEqualPrecOperator(string op, string stackTop)
        {
            return OperatorPrecedence[op] == OperatorPrecedence[stackTop];
        }

        /// <summary>
        /// Creates the operator object for op. ":=" with storeBit is the store into a bit of a
        /// variable. "(" and "," give null, as they never reach the RPN list; an unknown string
        /// gives null and an error.
        /// </summary>
        public static Operator CreateOperator(string op, ref ValidationResult validationResult, bool storeBit = false)
        {
            Operator oprtr;
            switch (op)
            {
                case Constants.ASSIGN:
                    oprtr = storeBit ? new BitFieldOperator(op) : new AssignmentOperator(op);
                    break;
                case Constants.OR:
                case Constants.XOR:
                case Constants.AND:
                case Constants.NOT:
                    oprtr = new LogicalOperator(op);
                    break;
                case Constants.NOT_EQUALS:
                case Constants.EQUALS:
                case Constants.LESSTHAN:
                case Constants.LESSTHAN_EQUAL:
                case Constants.GREATERTHAN:
                case Constants.GREATERTHAN_EQUALS:
                    oprtr = new ComparisonOperator(op);
                    break;
                case Constants.PLUS:
                case Constants.MINUS:
                case Constants.MULTIPLY:
                case Constants.DIVIDE:
                case Constants.MOD:
                    oprtr = new ArithmeticOperator(op);
                    break;
                case Constants.SHL:
                case Constants.SHR:
                case Constants.ROL:
                case Constants.ROR:
                    oprtr = new ShiftAndRotateOperator(op);
                    break;
                case Constants.ANY_BOOL:
                case Constants.ANY_USINT:
                case Constants.ANY_BYTE:
                case Constants.ANY_UINT:
                case Constants.ANY_WORD:
                case Constants.ANY_UDINT:
                case Constants.ANY_DWORD:
                case Constants.ANY_SINT:
                case Constants.ANY_INT:
                case Constants.ANY_DINT:
                    oprtr = new ConversionTypeOperator(op);
                    break;
                case Constants.Dot:
                    oprtr = new BitFieldOperator(op);
                    break;
                case Constants.IF:
                case Constants.ELSE:
                case Constants.ELSIF:
                case Constants.END_IF:
                    oprtr = new ConditionalOperator(op);
                    break;
                case Constants.LEFTBRACE:
                case Constants.RIGHTBRACE:
                case Constants.COMMA:
                    return null;
                default:
                    validationResult.Isvalid = false;
                    validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_UNSUPPORTED_OPERATOR"), op));
                    return null;
            }
            // NOT takes one operand.
            if (op == Constants.NOT)
            {
                oprtr.OperatorFormulaType = OperatorFormulaType.Unary;
            }
            return oprtr;
        }

        /// <summary>
        /// Pattern for Regex.Split: one capturing group, so the operators are kept as tokens.
        /// Keywords match as whole words in any case, longer symbols come before their prefixes,
        /// and white space separates tokens too (the tokenizer drops those pieces). The bit access
        /// alternative is written "[.]{1}|", which the simulator view removes to keep "a.3" whole.
        /// </summary>
        public static string GetOperatorsRegEx(ExpressionType exType)
        {
            var operators = OperatorGroups.Where(g => exType.HasFlag(g.Type)).SelectMany(g => g.Operators)
                .Concat(new[] { Constants.LEFTBRACE, Constants.RIGHTBRACE, Constants.COMMA, ";" }).Distinct().ToList();
            var words = operators.Where(o => char.IsLetter(o[0])).OrderByDescending(o => o.Length).Select(o => @"\b" + o + @"\b");
            var symbols = operators.Where(o => !char.IsLetter(o[0])).OrderByDescending(o => o.Length)
                .Select(o => o == Constants.Dot ? "[.]{1}" : Regex.Escape(o));
            return "(?i)(" + string.Join("|", words.Concat(symbols)) + @"|\s+)";
        }
    }
}
