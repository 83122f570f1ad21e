using System;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.InteropServices;
using Ralsanix.Interfaces;
using Ralsanix.Validator;
using Ralsanix.Validator.Operands;
using Ralsanix.Validator.Operators;
using Xunit;

namespace Ralsanix.Tests
{
    /// <summary>
    /// Validator (010): the tokenizer, operators evaluated on operands in precedence order, their
    /// error results, the operand kinds of user and system variables, and writing a variable into
    /// the simulator engine (the C stand-in). The Parser's record and hex building reads
    /// SimuGeneralMethods, which loads WPF, so it does not run here.
    /// </summary>
    public class ValidatorTests
    {
        /// <summary>
        /// The expected texts come from the validator's own resources, so the tests follow any
        /// change to the wording.
        /// </summary>
        static readonly ResourceManager Resources = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", typeof(Parser).Assembly);

        /// <summary>
        /// A result starts valid and only an error clears it, which is why the tests assert it
        /// stays true.
        /// </summary>
        static ValidationResult NewResult() => new ValidationResult { Isvalid = true, ErrorMessages = new List<string>() };

        static Operand Literal(string text)
        {
            var result = NewResult();
            // A null text stands for an absent operand, as for unary NOT. ANY lets the literal
            // take its own type.
            return text == null ? null : OperandHelper.CreateOperand(text, VarDataType.ANY, new List<VariableEntry>(), ref result);
        }

        static Operand Eval(string op, string lhs, string rhs, ref ValidationResult result)
        {
            return (Operand)OperatorHelper.CreateOperator(op, ref result).Eval(Literal(lhs), Literal(rhs), ref result);
        }

        /// <summary>
        /// Keywords are upper-cased but names that merely contain them, such as ORDER and NOTE,
        /// stay whole. A minus before a bracket is moved inside and applied to each term, even when
        /// the bracket is never closed.
        /// </summary>
        [Theory]
        [InlineData("X := -5 + a.3 * (n mod 2);", "X|:=|-5|+|a|.|3|*|(|n|MOD|2|)|;")]
        [InlineData("y:=x xor ORDER and not NOTE", "y|:=|x|XOR|ORDER|AND|NOT|NOTE")]
        [InlineData("elsif t>=T#1H2M3S then", "ELSIF|t|>=|T#1H2M3S|THEN")]
        [InlineData("z := ANY_TO_UINT(v)<>16#FF\r\nEND_IF", "z|:=|ANY_TO_UINT|(|v|)|<>|16#FF|END_IF")]
        [InlineData("X := -5 mod 2", "X|:=|-5|MOD|2")]
        [InlineData("X := -(a + 1)", "X|:=|(|-a|-|1|)")]
        [InlineData("X := -(2", "X|:=|(|-2")]
        public void StatementIsTokenised(string statement, string tokens)
        {
            Assert.Equal(tokens.Split('|'), new Tokenizer(statement).m_strarrTokens);
        }

        [Fact]
        public void OperatorsEvaluateInPrecedenceOrder()
        {
            // 20 - 2 * 3 MOD 4: "*" and "MOD" share a level above "-", so 2 * 3 comes first.
            Assert.True(OperatorHelper.IsHigherPrecOperator("*", "-"));
            Assert.True(OperatorHelper.IsEqualPrecOperator("MOD", "*"));
            Assert.True(OperatorHelper.IsLowerPrecOperator("OR", "AND"));
            var result = NewResult();
            var product = Eval("*", "2", "3", ref result);
            // 2 * 3 = 6, 6 MOD 4 = 2, and 20 - 2 = 18, all unsigned.
            var modulo = OperatorHelper.CreateOperator("MOD", ref result).Eval(product, Literal("4"), ref result);
            var difference = OperatorHelper.CreateOperator("-", ref result).Eval(Literal("20"), modulo, ref result);
            Assert.True(result.Isvalid);
            Assert.Equal(18u, ((Operand)difference).Value);
        }

        /// <summary>
        /// Assert.Equal compares the boxed type too, so 8u against 1 separates unsigned results
        /// from signed ones: -6 / -4 truncates to signed 1, and := yields the right-hand value.
        /// </summary>
        [Theory]
        [InlineData("5", "<", "7", true)]
        [InlineData("true", "AND", "false", false)]
        [InlineData("1", "SHL", "3", 8u)]
        [InlineData("true", "NOT", null, false)]
        [InlineData("-6", "/", "-4", 1)]
        [InlineData("5", ":=", "7", 7u)]
        public void OperatorEvaluatesOperands(string lhs, string op, string rhs, object expected)
        {
            var result = NewResult();
            Assert.Equal(expected, Eval(op, lhs, rhs, ref result).Value);
            Assert.True(result.Isvalid);
        }

        [Theory]
        [InlineData("5", "+", "-5", "ERROR_TYPE_MISMATCH")]
        [InlineData("true", "+", "5", "ERROR_TYPE_INVALID_FOR_OPERATION")]
        [InlineData("5", ">=", "false", "ERROR_TYPE_INVALID_FOR_OPERATION")]
        public void OperandTypeMismatchIsAnError(string lhs, string op, string rhs, string key)
        {
            var result = NewResult();
            Assert.Null(Eval(op, lhs, rhs, ref result));
            Assert.False(result.Isvalid);
            // Only the text before the opening quote is compared, since the operand text is
            // inserted after it.
            Assert.StartsWith(Resources.GetString(key).Split('“')[0], Assert.Single(result.ErrorMessages));
        }

        [Fact]
        public void ShiftThatCannotConvertItsOperandIsAnError()
        {
            var result = NewResult();
            // The value is boxed as ushort while its type says UINT, so SHL cannot convert it.
            var lhs = new IntOperand("a", (ushort)1) { OperandType = VarDataType.UINT };
            var rhs = new IntOperand("3", 3u) { OperandType = VarDataType.UINT };
            Assert.Null(OperatorHelper.CreateOperator("SHL", ref result).Eval(lhs, rhs, ref result));
            Assert.False(result.Isvalid);
        }

        [Fact]
        public void UnknownOperatorIsAnError()
        {
            var result = NewResult();
            Assert.Null(OperatorHelper.CreateOperator("**", ref result));
            Assert.False(result.Isvalid);
            Assert.Equal(string.Format(Resources.GetString("ERROR_UNSUPPORTED_OPERATOR"), "**"), Assert.Single(result.ErrorMessages));
        }

        [Fact]
        public void UserAndSystemVariablesAreOperandsOfTheirOwnSpace()
        {
            // The parser takes Variable and Argument operands as assignment targets (a constant
            // assigned to them gets their type) and encodes Argument operands as system variables.
            var variables = new List<VariableEntry>
            {
                new VariableEntry { Source = "COUNT", Type = VarDataType.UINT, Class = VarClass.uservariable },
                new VariableEntry { Source = "SPEED_OUT", Type = VarDataType.UINT, Class = VarClass.SysOutput }
            };
            var result = NewResult();
            var count = OperandHelper.CreateOperand("COUNT", VarDataType.ANY, variables, ref result);
            var speedOut = OperandHelper.CreateOperand("SPEED_OUT", VarDataType.ANY, variables, ref result);
            Assert.Equal(OperandCategory.Variable, count.Category);
            Assert.Equal(OperandCategory.Argument, speedOut.Category);
            Assert.NotEqual(count.Category, speedOut.Category);
        }

        /// <summary>
        /// Must match the engine export: fSet false reads, fSvar true selects system variables, and
        /// 0 means success.
        /// </summary>
        delegate int CopyVar(bool fSet, bool fSvar, ushort index, byte[] item);

        [Theory]
        [InlineData("200", VarDataType.USINT, "Usint", 200)]
        [InlineData("-3", VarDataType.SINT, "Sint", 0xFD)]
        [InlineData("70000", VarDataType.UDINT, "Udint", 70000)]
        [InlineData("300", VarDataType.BYTE, "Byte", null)]
        [InlineData("yes", VarDataType.BOOL, "Bool", null)]
        public void VariableValueIsWrittenToTheEngine(string value, VarDataType type, string engineType, int? stored)
        {
            // 300 does not fit a BYTE and "yes" is no BOOL, so both are rejected and read back as
            // 0.
            var result = Simulate.SetVarValue(true, true, 3, value, type);
            Assert.Equal(stored != null, result.Isvalid);

            // The engine's own copy function for that type reads system variable 3 back.
            var engine = NativeLibrary.Load("Simulator.dll", typeof(Simulate).Assembly, null);
            var read = Marshal.GetDelegateForFunctionPointer<CopyVar>(NativeLibrary.GetExport(engine, "seldelinCopyVar" + engineType));
            byte[] item = new byte[4];
            Assert.Equal(0, read(false, true, 3, item));
            // -3 as SINT is stored as the byte 0xFD, and the zeroed buffer leaves the upper three
            // bytes 0.
            Assert.Equal(stored ?? 0, BitConverter.ToInt32(item));
        }
    }
}
