/*
 * Holds the token strings the validator compares operator values, keywords and conversion names
 * against, plus numeric codes for the conditional keywords. It also defines the ExpressionType
 * enum for classifying expressions. OperandHelper compares an operator's Value with EQUALS,
 * NOT_EQUALS, MOD, MULTIPLY and DIVIDE, so changing one of those strings changes which operators
 * it accepts for TIME operands.
 */
using System;

namespace Ralsanix.Validator
{
    public static class Constants
    {
        /// <summary>
        /// IsValidOperand in OperandHelper tests for ":=" with its own literal rather than this
        /// constant, so the two must be kept in step by hand.
        /// </summary>
        public const string ASSIGN = ":=";

        public const string OR = "OR";
        public const string XOR = "XOR";
        public const string AND = "AND";

        public const string NOT_EQUALS = "<>";
        public const string EQUALS = "=";
        public const string LESSTHAN = "<";
        public const string LESSTHAN_EQUAL = "<=";
        public const string GREATERTHAN = ">";
        public const string GREATERTHAN_EQUALS = ">=";

        public const string MINUS = "-";
        public const string PLUS = "+";
        public const string MOD = "MOD";
        public const string DIVIDE = "/";
        public const string MULTIPLY = "*";

        public const string NOT = "NOT";

        public const string COMMA = ",";

        public const string SHL = "SHL";  // Shift Left
        public const string SHR = "SHR"; // Shift Right
        public const string ROL = "ROL"; // Rotate Left
        public const string ROR = "ROR"; // Rotate Right

        public const string ANY_BOOL = "ANY_TO_BOOL";
        public const string ANY_USINT = "ANY_TO_USINT";
        public const string ANY_BYTE = "ANY_TO_BYTE";
        public const string ANY_UINT = "ANY_TO_UINT";
        public const string ANY_WORD = "ANY_TO_WORD";
        public const string ANY_UDINT = "ANY_TO_UDINT";
        public const string ANY_DWORD = "ANY_TO_DWORD";
        public const string ANY_SINT = "ANY_TO_SINT";
        public const string ANY_INT = "ANY_TO_INT";
        public const string ANY_DINT = "ANY_TO_DINT";

        public const string LEFTBRACE = "(";
        public const string RIGHTBRACE = ")";

        public const string TRUE = "TRUE";
        public const string FALSE = "FALSE";

        public const string Dot = ".";

        public const string IF = "IF";
        public const string ELSE = "ELSE";
        public const string ELSIF = "ELSIF";
        public const string END_IF = "END_IF";

        /// <summary>
        /// The four keyword codes follow on from CONDITIONAL_OPT + 5 one after another: IF is 34,
        /// ELSE 35, ELSIF 36 and END_IF 37. ELSE is numbered before ELSIF.
        /// </summary>
        public const uint CONDITIONAL_OPT = 29;
        public const uint CONDITIONAL_IF_OPT = CONDITIONAL_OPT + 5;
        public const uint CONDITIONAL_ELSE_OPT = CONDITIONAL_IF_OPT + 1;
        public const uint CONDITIONAL_ELSEIF_OPT = CONDITIONAL_ELSE_OPT + 1;
        public const uint CONDITIONAL_ENDIF_OPT = CONDITIONAL_ELSEIF_OPT + 1;


    }

    /// <summary>
    /// Despite [Flags], the values are not single distinct bits. ET_COMPARISON (3) equals
    /// ET_ASSIGNMENT | ET_ARITHMETIC, and ET_Other and ET_BIT are both 7, so those two members
    /// compare equal and cannot be told apart at run time.
    /// </summary>
    [Flags]
    public enum ExpressionType
    {
        ET_ASSIGNMENT = 1, // For Assignment, we always need an lvalue, so we are starting with 0b00000001
        ET_ARITHMETIC = 2, // 0b00000010
        ET_COMPARISON = 3, // 3 is are more than 1 bits. inside if statement we are using aggregator.
        ET_LOGICAL = 4, // 0b00000100
        ET_SHIFT_ROTATION = 5, // 0b00000101
        ET_TYPE_CONVERSION = 6, // 0b00000110
        ET_Other = 7, //0b00000111
        ET_BIT = 7, // 0b00000111
        ET_TIMEVALUE = 8, // 0b00001000
        ET_CONDITIONAL = 9
    }
}
