/*
 * Turns source tokens into typed operands and checks whether an operator's operand types fit
 * together. CreateOperand resolves a token in this order: a declared variable, then an
 * instance.output reference to a function block, then a bool, unsigned, signed or time literal. It
 * wraps the value in a BoolOperand or IntOperand. IsValidOperand applies type rules per operator
 * family and hands any case with a TIME operand to ValidateForTimeType. Failures are not thrown:
 * they append a localized message and clear Isvalid. UpdateIndexAndSetValue and SetValue turn
 * declared variables' display text into typed values and give each variable a per-type local
 * index, using the shared SimuGeneralMethods lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Ralsanix.Common;
using Ralsanix.Interfaces;

namespace Ralsanix.Validator.Operands
{
    public class OperandHelper
    {
        /// <summary>
        /// Creates the operand.
        /// </summary>
        /// <param name="szVarName">Name of the sz variable.</param>
        /// <param name="dType">Type of the d.</param>
        /// <param name="variables">The variables.</param>
        /// <returns>IOperand.</returns>
        public static Operand CreateOperand(string szVarName, VarDataType dType, List<VariableEntry> variables, ref ValidationResult validationResult)
        {
            // Returns null when the token cannot be resolved, or when it resolves to a type
            // outside the bool and integer families. In both cases the error is already in
            // validationResult, so callers must check for null.
            Operand operand = null;
            object value = null;
            var OptType = OperandCategory.Operand;
            VarDataType type = VarDataType.ANY;
            // Declared variables are matched first, by exact case-sensitive Source name, so they
            // win over any literal reading. dType is ignored on this path. If two variables share
            // a name, the first one is used.
            if (variables.Any(x => x.Source.Equals(szVarName)))
            {
                var variable = variables.First(x => x.Source.Equals(szVarName));
                // A variable with no value yet gets its type's default, so a DINT that was never
                // initialized still produces an operand holding 0. If SetValue cannot supply a
                // default, value stays null and the unsupported-type error below fires.
                value = variable.Value ?? SetValue(variable.Type);
                type = variable.Type;
                // User variables become OperandCategory.Variable and every other class (system
                // variables, block instances) OperandCategory.Argument, as the parser encodes them.
                OptType = (variable.Class == VarClass.Variable) ? OperandCategory.Variable : OperandCategory.Argument;
            }
            // Fn block parameter
            else if (szVarName.Contains("."))
            {
                // For "T1.Q" this splits into ["T1", "Q"]. "A.B.C" has three parts and is
                // rejected. A dotted name that fails any check leaves value null and ends in the
                // unsupported-type error, which names the token.
                string[] fnBlocks = szVarName.Split('.');

                // A reference is accepted only if it has exactly one dot, the prefix is a declared
                // instance, and that instance's function block lists the suffix as an output.
                // A block name that is not in SimuFunctions is not accepted.
                if (fnBlocks.Length == 2 && variables.Any(x => x.Source.Equals(fnBlocks[0])) &&
                    SimuGeneralMethods.SimuFunctions.FirstOrDefault(f => f.Name.Equals(variables.First(x => x.Source.Equals(fnBlocks[0])).FunctionBlock))?.OutputParam.Any(p => p.Name.Equals(fnBlocks[1])) == true)
                {
                    // These lookups repeat the ones in the condition, so each First call is
                    // guaranteed a match. The operand gets the output's type default, not a live
                    // output value.
                    var fnBlockOutputParam = SimuGeneralMethods.SimuFunctions.First(f => f.Name.Equals(variables.First(x => x.Source.Equals(fnBlocks[0])).FunctionBlock)).OutputParam.First(p => p.Name.Equals(fnBlocks[1]));
                    value = SetValue(fnBlockOutputParam.Type);
                    type = fnBlockOutputParam.Type;
                    OptType = OperandCategory.Operand;
                }
            }
            else
            {
                // Order matters. With dType ANY, "5" parses as unsigned and becomes UDINT, while
                // "-5" fails uint.TryParse and becomes DINT. bool.TryParse ignores case, so "true"
                // and "TRUE" both become BOOL. A dType such as INT admits none of the three
                // branches, and only the time parse is tried.
                if ((dType == VarDataType.ANY || dType == VarDataType.BOOL) && bool.TryParse(szVarName, out bool boolValue))
                {
                    value = boolValue;
                    type = VarDataType.BOOL;
                    OptType = OperandCategory.Constant;
                }
                else if ((dType == VarDataType.ANY || dType == VarDataType.UDINT) && uint.TryParse(szVarName, out uint uintValue))
                {
                    value = uintValue;
                    type = VarDataType.UDINT;
                    OptType = OperandCategory.Constant;
                }
                else if ((dType == VarDataType.ANY || dType == VarDataType.DINT) && int.TryParse(szVarName, out int intValue))
                {
                    value = intValue;
                    type = VarDataType.DINT;
                    OptType = OperandCategory.Constant;
                }
                else
                {
                    // IsValidTime returns a tuple whose Item1 is the success flag. The whole tuple
                    // is passed on to GetTime.
                    var time = SimuGeneralMethods.IsValidTime(szVarName);
                    if (time.Item1)
                    {
                        value = SimuGeneralMethods.GetTime(time);
                        type = VarDataType.TIME;
                        OptType = OperandCategory.Constant;
                    }
                }
            }

            //load unknown datatype
            if (value == null)
            {
                // The message is formatted with the token text. The error at 325 uses the resolved
                // type instead.
                ResourceManager resourcemanager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(resourcemanager.GetString("ERROR_UNSUPPORTED_TYPE"), szVarName));
                return operand;
            }

            // FB-typed operands are modelled as BoolOperand, and TIME values share IntOperand with
            // the integer types. Any other type that still produced a value yields null plus an
            // error.
            switch (type)
            {
                case VarDataType.BOOL:
                case VarDataType.FB:
                    operand = new BoolOperand(szVarName, value);
                    break;

                case VarDataType.UINT:
                case VarDataType.UDINT:
                case VarDataType.USINT:
                case VarDataType.BYTE:
                case VarDataType.WORD:
                case VarDataType.DWORD:
                case VarDataType.SINT:
                case VarDataType.INT:
                case VarDataType.DINT:
                case VarDataType.TIME:
                    operand = new IntOperand(szVarName, value);
                    break;

                default:
                    ResourceManager resourcemanager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());
                    validationResult.Isvalid = false;
                    validationResult.ErrorMessages.Add(string.Format(resourcemanager.GetString("ERROR_UNSUPPORTED_TYPE"), type));
                    break;
            }

            if (operand != null)
            {
                // The constructors receive only the name and value, so type and category must be
                // stamped here. Otherwise they would keep whatever defaults the constructors set.
                operand.OperandType = type;
                operand.Category = OptType;
            }

            return operand;
        }

        public static bool IsValidOperand(Operators.Operator Operator, IOperand lhs, IOperand rhs, ref ValidationResult validationResult)
        {
            // Checks run in this order: unary operator, UNKNOWN rhs, boolean ban, bit-field index,
            // TIME rules, then the same-type rule. The first one that decides returns. lhs and rhs
            // must really be Operand instances, because every cast here is a direct cast that
            // throws InvalidCastException otherwise.
            if (Operator != null && Operator.OperatorFormulaType == OperatorFormulaType.Unary)
                return true;
            if (((Operand)rhs).OperandType == VarDataType.UNKNOWN)
                return true;
            // BOOL is refused for all arithmetic, for shift and rotate, and for comparisons other
            // than = and <>. So TRUE < FALSE fails here, while TRUE = FALSE passes on to the
            // same-type rule.
            if (Operator is Operators.ArithmeticOperator || (((Operator is Operators.ComparisonOperator && Operator.Value != "=") && Operator.Value != "<>") || Operator is Operators.ShiftAndRotateOperator))
            {
                if (((Operand)lhs).OperandType == VarDataType.BOOL || ((Operand)rhs).OperandType == VarDataType.BOOL)
                {
                    ResourceManager resourcemanager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());
                    validationResult.ErrorMessages.Add(string.Format(resourcemanager.GetString("ERROR_TYPE_INVALID_FOR_OPERATION"), "Boolean", Operator.Value));
                    validationResult.Isvalid = false;
                    return false;
                }
            }
            // For a bit-field operator other than ":=", both sides must be one of the nine integer
            // types. The rhs value, taken as a bit index, must be below the lhs type's Size from
            // SimuDatatypes. If Size is 8, index 7 passes and 8 fails with ERROR_INDEX_OUTRANGE.
            if (Operator is Operators.BitFieldOperator && Operator.Value != ":=")
            {
                var dataType = SimuGeneralMethods.SimuDatatypes.FirstOrDefault(x => x.DataType == ((Operand)lhs).OperandType);
                if (((Operand)lhs).OperandType == VarDataType.BYTE ||
                        ((Operand)lhs).OperandType == VarDataType.WORD ||
                        ((Operand)lhs).OperandType == VarDataType.DWORD ||
                        ((Operand)lhs).OperandType == VarDataType.UINT ||
                        ((Operand)lhs).OperandType == VarDataType.UDINT ||
                        ((Operand)lhs).OperandType == VarDataType.USINT ||
                        ((Operand)lhs).OperandType == VarDataType.SINT || ((Operand)lhs).OperandType == VarDataType.INT || ((Operand)lhs).OperandType == VarDataType.DINT)
                {
                    if (((Operand)rhs).OperandType == VarDataType.BYTE ||
                        ((Operand)rhs).OperandType == VarDataType.WORD ||
                        ((Operand)rhs).OperandType == VarDataType.DWORD ||
                        ((Operand)rhs).OperandType == VarDataType.UINT ||
                        ((Operand)rhs).OperandType == VarDataType.UDINT ||
                        ((Operand)rhs).OperandType == VarDataType.USINT ||
                        ((Operand)rhs).OperandType == VarDataType.SINT || ((Operand)rhs).OperandType == VarDataType.INT || ((Operand)rhs).OperandType == VarDataType.DINT)
                    {
                        // If the lhs type is missing from SimuDatatypes, dataType?.Size is null
                        // and Convert.ToInt32 gives 0, so every index is rejected. The rhs Value
                        // is the operand's current value: for a variable, its stored or default
                        // value.
                        var lhsdatabits = Convert.ToInt32(dataType?.Size);
                        var rhsNumber = Convert.ToInt32(((Operand)rhs).Value);
                        if (lhsdatabits > rhsNumber)
                        {
                            return true;
                        }
                        else
                        {
                            ResourceManager resourcemanager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());
                            validationResult.ErrorMessages.Add(resourcemanager.GetString("ERROR_INDEX_OUTRANGE"));
                            validationResult.Isvalid = false;
                            return false;
                        }
                    }
                }
                // Reached when either side is not an integer type. The message names the lhs type,
                // or null if it is not in SimuDatatypes.
                ResourceManager resource = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());
                validationResult.ErrorMessages.Add(string.Format(resource.GetString("ERROR_TYPE_INVALID_FOR_OPERATION"), dataType?.Name, Operator.Value));
                validationResult.Isvalid = false;
                return false;
            }

            //time - time
            if (((Operand)lhs).OperandType == VarDataType.TIME || ((Operand)rhs).OperandType == VarDataType.TIME)
            {
                // TIME cases return whatever ValidateForTimeType decides and skip the same-type
                // rule. BOOL was already refused above, so TIME + BOOL fails at the boolean check
                // first.
                return ValidateForTimeType(Operator, lhs, rhs, ref validationResult);
            }

            // These families need identical OperandType on both sides. For example, a DINT
            // variable plus the literal "5" fails with ERROR_TYPE_MISMATCH, because CreateOperand
            // types "5" as UDINT. Other operators, and a null Operator, also need equal types but
            // add no message, only a cleared Isvalid.
            if (Operator is Operators.ArithmeticOperator || Operator is Operators.ComparisonOperator || Operator is Operators.ShiftAndRotateOperator || Operator is Operators.LogicalOperator || Operator is Operators.AssignmentOperator)
            {
                if (((Operand)lhs).OperandType == ((Operand)rhs).OperandType)
                {
                    return true;
                }
                ResourceManager resourcemanager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());
                validationResult.ErrorMessages.Add(string.Format(resourcemanager.GetString("ERROR_TYPE_MISMATCH"), Operator.Value));
            }
            else
            {
                if (((Operand)lhs).OperandType == ((Operand)rhs).OperandType)
                    return true;
            }

            validationResult.Isvalid = false;
            return false;
        }

        /// <summary>
        /// Only called when at least one side is TIME. Logical, shift/rotate and conversion
        /// operators are refused outright.
        /// </summary>
        private static bool ValidateForTimeType(Operators.Operator Operator, IOperand lhs, IOperand rhs, ref ValidationResult validationResult)
        {
            ResourceManager resourcemanager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());

            if (Operator is Operators.LogicalOperator || Operator is Operators.ShiftAndRotateOperator || Operator is Operators.ConversionTypeOperator)
            {
                validationResult.ErrorMessages.Add(string.Format(resourcemanager.GetString("ERROR_TYPE_INVALID_FOR_OPERATION"), VarDataType.TIME, Operator.Value));
                validationResult.Isvalid = false;
                return false;
            }

            //For comparison operator =,<>
            if (Operator is Operators.ComparisonOperator)
            {
                // Equality and inequality are refused for TIME, while the ordering comparisons
                // fall through and are accepted at 485.
                if (Operator.Value.Equals(Constants.EQUALS) || Operator.Value.Equals(Constants.NOT_EQUALS))
                {
                    validationResult.ErrorMessages.Add(string.Format(resourcemanager.GetString("ERROR_TYPE_INVALID_FOR_OPERATION"), VarDataType.TIME, Operator.Value));
                    validationResult.Isvalid = false;
                    return false;
                }
            }

            if (Operator is Operators.ArithmeticOperator)
            {
                // MOD is refused. MULTIPLY and DIVIDE need TIME on one side and an integer type on
                // the other, in either order: TIME * DINT and DINT / TIME pass, but TIME * TIME
                // reaches ERROR_ARGUMENT_INVALID.
                if (Operator.Value.Equals(Constants.MOD))
                {
                    validationResult.ErrorMessages.Add(string.Format(resourcemanager.GetString("ERROR_TYPE_INVALID_FOR_OPERATION"), VarDataType.TIME, Operator.Value));
                    validationResult.Isvalid = false;
                    return false;
                }
                else if (Operator.Value.Equals(Constants.MULTIPLY) || Operator.Value.Equals(Constants.DIVIDE))
                {
                    if (((Operand)rhs).OperandType == VarDataType.WORD ||
                        ((Operand)rhs).OperandType == VarDataType.BYTE ||
                        ((Operand)rhs).OperandType == VarDataType.DWORD ||
                        ((Operand)rhs).OperandType == VarDataType.UINT ||
                        ((Operand)rhs).OperandType == VarDataType.UDINT ||
                        ((Operand)rhs).OperandType == VarDataType.USINT ||
                        ((Operand)rhs).OperandType == VarDataType.SINT ||
                        ((Operand)rhs).OperandType == VarDataType.INT ||
                        ((Operand)rhs).OperandType == VarDataType.DINT)
                    {
                        if (((Operand)lhs).OperandType == VarDataType.TIME)
                        {
                            return true;
                        }
                    }
                    if (((Operand)lhs).OperandType == VarDataType.WORD ||
                        ((Operand)lhs).OperandType == VarDataType.BYTE ||
                        ((Operand)lhs).OperandType == VarDataType.DWORD ||
                        ((Operand)lhs).OperandType == VarDataType.UINT ||
                        ((Operand)lhs).OperandType == VarDataType.UDINT ||
                        ((Operand)lhs).OperandType == VarDataType.USINT ||
                        ((Operand)lhs).OperandType == VarDataType.SINT ||
                        ((Operand)lhs).OperandType == VarDataType.INT ||
                        ((Operand)lhs).OperandType == VarDataType.DINT)
                    {
                        if (((Operand)rhs).OperandType == VarDataType.TIME)
                            return true;
                    }
                    validationResult.ErrorMessages.Add(string.Format(resourcemanager.GetString("ERROR_ARGUMENT_INVALID"), Operator.Value));
                    validationResult.Isvalid = false;
                    return false;
                }
            }
            //other comparision operations
            if (((Operand)lhs).OperandType == VarDataType.TIME || ((Operand)rhs).OperandType == VarDataType.TIME)
            {
                return true;
            }

            validationResult.ErrorMessages.Add(string.Format(resourcemanager.GetString("ERROR_ARGUMENT_INVALID"), Operator.Value));
            validationResult.Isvalid = false;
            return false;
        }

        public static void UpdateIndexAndSetValue()
        {
            // Only user variables (VarClass.Variable) take part, grouped by data type with FB
            // excluded. Types missing from SimuDatatypes are skipped, and their variables keep
            // their old Value and LocalIndex.
            if (SimuGeneralMethods.SimuVariables != null)
            {
                var groupByDataType = SimuGeneralMethods.SimuVariables?.FindAll(s => s.Class == VarClass.Variable)
                    .GroupBy(type => type.Type).Where(g => g.Key != (VarDataType.FB));

                if (groupByDataType != null)
                    foreach (var varTypeGroup in groupByDataType)
                    {
                        var dataType = SimuGeneralMethods.SimuDatatypes?.FirstOrDefault(x => x.DataType == varTypeGroup?.Key);
                        if (dataType != null && varTypeGroup.Count() != 0)
                        {
                            // Indices are numbered from 0 within each type: first the initialized
                            // variables in list order, then the rest. With DINT variables a
                            // (initialized), b (not) and c (initialized), a gets 0, c gets 1 and b
                            // gets 2.
                            var tempList = new List<VariableEntry>();
                            int localIndex = 0;
                            foreach (var item in varTypeGroup)
                            {
                                if (item.IsInitialized)
                                {
                                    // SetValue returns null when DisplayValue does not convert.
                                    // Value is then null, and CreateOperand later replaces it with
                                    // the type default at 238.
                                    item.Value = SetValue(item.Type, item.DisplayValue);
                                    item.LocalIndex = localIndex;
                                    localIndex++;
                                }
                                else
                                {
                                    tempList.Add(item);
                                }
                            }
                            // Now loop through un-initialized variables
                            foreach (var item in tempList)
                            {
                                item.Value = SetValue(item.Type);
                                item.LocalIndex = localIndex;
                                localIndex++;
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="valuetype">The valuetype.</param>
        /// <param name="formatvalue">The value.</param>
        /// <returns>object.</returns>
        public static object SetValue(VarDataType valuetype, object formatvalue = null)
        {
            // With formatvalue present, BYTE/USINT, WORD/UINT and DWORD/UDINT accept the base
            // prefixes 16#, 8# and 2#. For example, "16#FF" as BYTE becomes "FF" in base 16, which
            // is 255. The prefix is found with Contains and all copies are removed, not just a
            // leading one. SINT, INT and DINT get no prefix handling, so "16#10" throws and the
            // method returns null.
            try
            {
                if (formatvalue != null)
                {
                    switch (valuetype)
                    {
                        case VarDataType.BOOL:
                            return Convert.ToBoolean(formatvalue);
                        case VarDataType.SINT:
                            return Convert.ToSByte(formatvalue);
                        case VarDataType.INT:
                            return Convert.ToInt16(formatvalue);
                        case VarDataType.DINT:
                            return Convert.ToInt32(formatvalue);
                        case VarDataType.BYTE:
                        case VarDataType.USINT:
                            if (formatvalue.ToString().Contains("16#"))
                            {
                                return Convert.ToByte(formatvalue.ToString().Replace("16#", ""), 16);
                            }
                            else
                            if (formatvalue.ToString().Contains("8#"))
                            {
                                return Convert.ToByte(formatvalue.ToString().Replace("8#", ""), 8);
                            }
                            else
                            if (formatvalue.ToString().Contains("2#"))
                            {
                                return Convert.ToByte(formatvalue.ToString().Replace("2#", ""), 2);
                            }
                            else
                            {
                                // Plain text is converted in base 10, and out-of-range text
                                // throws. For example, "300" overflows a byte, and the catch below
                                // turns that into null.
                                return Convert.ToByte(formatvalue);
                            }
                        case VarDataType.WORD:
                        case VarDataType.UINT:
                            if (formatvalue.ToString().Contains("16#"))
                            {
                                return Convert.ToUInt16(formatvalue.ToString().Replace("16#", ""), 16);
                            }
                            else
                            if (formatvalue.ToString().Contains("8#"))
                            {
                                return Convert.ToUInt16(formatvalue.ToString().Replace("8#", ""), 8);
                            }
                            else
                            if (formatvalue.ToString().Contains("2#"))
                            {
                                return Convert.ToUInt16(formatvalue.ToString().Replace("2#", ""), 2);
                            }
                            else
                            {
                                return Convert.ToUInt16(formatvalue);
                            }
                        case VarDataType.DWORD:
                        case VarDataType.UDINT:
                            if (formatvalue.ToString().Contains("16#"))
                            {
                                return Convert.ToUInt32(formatvalue.ToString().Replace("16#", ""), 16);
                            }
                            else
                            if (formatvalue.ToString().Contains("8#"))
                            {
                                return Convert.ToUInt32(formatvalue.ToString().Replace("8#", ""), 8);
                            }
                            else
                            if (formatvalue.ToString().Contains("2#"))
                            {
                                return Convert.ToUInt32(formatvalue.ToString().Replace("2#", ""), 2);
                            }
                            else
                            {
                                return Convert.ToUInt32(formatvalue);
                            }
                        case VarDataType.TIME:
                            return SimuGeneralMethods.GetTime(SimuGeneralMethods.IsValidTime(formatvalue.ToString()));
                        // A type not listed, including FB, returns null when a formatvalue is
                        // supplied.
                        default:
                            return null;
                    }
                }
                // Without formatvalue, each type gets a zero of a matching CLR width: BOOL false,
                // SINT and FB sbyte, INT short, DINT int, BYTE/USINT byte, WORD/UINT ushort, and
                // DWORD/UDINT/TIME uint. Any other type falls through to null.
                switch (valuetype)
                {
                    case VarDataType.BOOL:
                        return false;
                    case VarDataType.SINT:
                    case VarDataType.FB:
                        return (sbyte)default;

                    case VarDataType.INT:
                        return (short)default;

                    case VarDataType.DINT:
                        return default(int);

                    case VarDataType.BYTE:
                    case VarDataType.USINT:
                        return (byte)default;

                    case VarDataType.WORD:
                    case VarDataType.UINT:
                        return (ushort)default;

                    case VarDataType.DWORD:
                    case VarDataType.UDINT:
                        return default(uint);

                    case VarDataType.TIME:
                        return default(uint);
                }
            }
            catch (Exception ex)
            {
                // Every conversion error is swallowed, and the method returns null. Callers treat
                // null as "no value": CreateOperand reports it as an unsupported type.
                if (ex != null)
                {
                    ex.ToString();
                }
            }
            return null;
        }
    }
}
