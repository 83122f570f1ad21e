/*
 * Validates statements built from tokens such as :=, IF and END_IF, and turns them into a binary
 * program image. GetRPNNotation reorders one statement's tokens into postfix order with a
 * shunting-yard pass. EvaluateRPN then type-checks that postfix list by running it on a stack of
 * placeholder operands, converting literal constants to the type they meet, and GetInstruction
 * maps each item to an encoded instruction. The record builders form a chain in which each step
 * calls the next: FillFunctionOutParameters, GenerateUvarRecordsStruct,
 * GenerateFunctionRecordStruct, GenerateInstructions, GenerateProgramRecordStruct and then
 * GenerateFileDescriptionRecordStruct, because later records need indices and byte counts set by
 * earlier ones. CreateHexFile and GetOutput join the stored records of each program in one fixed
 * order, for the hex file and for the simulator, and errors are appended to the shared
 * validationResult rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Ralsanix.Common;
using Ralsanix.Common.SimuResource;
using Ralsanix.Validator.Operands;
using Ralsanix.Validator.Operators;
using Ralsanix.Interfaces;
using System.Resources;

namespace Ralsanix.Validator
{
    /// <summary>
    /// Holds one validation session: the shared result, the collected warnings and the resource
    /// lookup for message texts. Its methods read and write the project state kept in
    /// SimuGeneralMethods, such as program instruction lists and record bytes, rather than keeping
    /// their own copies.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Supplies the text for every error and warning key used below; the placeholders in those
        /// texts are filled by string.Format with the arguments given at each call.
        /// </summary>
        readonly ResourceManager mResourceManager;
        #region Member Declaration Section
        /// <summary>
        /// Shared outcome of all steps: each check sets Isvalid to false and appends a message, and
        /// the result is passed by ref to helpers so that they add to the same lists. Only the
        /// constructor and CreateHexFile reset it, so messages pile up across calls on one
        /// instance.
        /// </summary>
        public ValidationResult validationResult;
        /// <summary>
        /// Non-fatal notes; only the step-limit check in GenerateInstructions adds to this list,
        /// and nothing here clears it.
        /// </summary>
        public List<string> Warnings = new List<string>();
        /// <summary>
        /// Bases for the 16-bit address at the head of each record. Uninitialized-variable records
        /// add the data type id, program records add the program id except for SETUP, file
        /// description records add it except for the last program, and the function record uses its
        /// base as it is.
        /// </summary>
        const ushort DefaultUvarAddress = 0xA000;
        const ushort DefaultFvarAddress = 0xA100;
        const ushort DefaultFileDesAddress = 0xA300;
        const ushort DefaultFileAddress = 0xA200;
        /// <summary>
        /// Fill byte used to make odd-length records even and to stand in for an empty name,
        /// revision or description.
        /// </summary>
        readonly byte paddingByte;
        /// <summary>
        /// Fallback id written when a data type or operator lookup finds no match.
        /// </summary>
        const int DEFAULT_ID = 9999;
        #endregion

        public Parser()
        {
            mResourceManager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());
            // The session starts valid with empty lists; the checks in this class only turn
            // Isvalid to false, until CreateHexFile resets it.
            validationResult = new ValidationResult { Isvalid = true, ErrorMessages = new List<string>(), SimulateLogMessage = new List<string>() };
        }

        #region General Methods
        /// <summary>
        /// Converts one statement's tokens into postfix order and returns operands and operators as
        /// objects in an ArrayList; storeBit reports that the assignment target had the X . n :=
        /// form. Assignment targets are held back in funcMain and written just before their :=, so
        /// the value comes first: if + ranks above :=, X := a + b becomes a b + X :=. Function-call
        /// shapes are checked on the way, and each failure is recorded in validationResult while
        /// the partial list is still returned.
        /// </summary>
        public ArrayList GetRPNNotation(List<string> tokens, out bool storeBit)
        {
            ArrayList arrExpr = new ArrayList();
            // Set only when a := leaves the stack in the final drain with a . directly below it;
            // it reaches the caller through storeBit and the created operators.
            bool f_st = false;

            try
            {
                // funcMain keeps assignment targets and opStackMain keeps pending operators and
                // open brackets; both hold raw strings, which become objects only when they are
                // written out.
                Stack funcMain = new Stack();
                Stack opStackMain = new Stack();
                List<VariableEntry> SimuVariables = SimuGeneralMethods.SimuVariables;

                string OpExpression = string.Empty;
                // Starts at -1 because it is raised before use, so it always equals the position
                // of tok, blank tokens included; the lookahead reads the untrimmed tokens list.
                int tokenIndex = -1;
                foreach (string tok in tokens)
                {
                    tokenIndex++;
                    string token = tok.Trim();
                    if (token.Length > 0)
                    {
                        // A non-operator token is held as a target, written as an operand or
                        // reported; the continue below keeps it away from the operator handling.
                        if (!OperatorHelper.IsOperator(token))
                        {
                            // A name directly followed by := is a target: pushing it to funcMain
                            // delays it until its := is written.
                            if (((tokenIndex + 2) <= tokens.Count)
                                && tokens[tokenIndex + 1].Equals(":="))
                            {
                                funcMain.Push(token);
                            }
                            else if (((tokenIndex + 3) < tokens.Count)
                                && tokens[tokenIndex + 1].Equals(".")
                                && tokens[tokenIndex + 3].Equals(":="))
                            {
                                // Matches the X . n := form at its first name; n is then caught by
                                // the check above, so funcMain gets X and then n, and when the :=
                                // leaves the stack they are written as n X.
                                funcMain.Push(token);
                            }
                            else if (CheckIFOperandHasValidOperatorToPerform(tokenIndex, tokens))
                            {
                                // A word counts as an operand only with an operator on at least
                                // one side. THEN passes that test but is dropped, so it never
                                // reaches the output.
                                if (!token.Equals("THEN"))
                                {
                                    var operand = OperandHelper.CreateOperand(token, VarDataType.Constant, SimuVariables, ref validationResult);
                                    arrExpr.Add(operand);
                                    OpExpression += token;
                                }
                            }
                            else
                            {
                                // A lone name, or two names in a row such as A B, has no operator
                                // neighbour and is reported with ERROR_VAR_HAS_NO_OPERATOR.
                                validationResult.Isvalid = false;
                                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_VAR_HAS_NO_OPERATOR"), token));
                            }
                            continue;
                        }

                        var op = token;
                        #region Standardize Arguments functions calls
                        // Homogeneous functions are expected in the shape NAME ( x , y ). A failed
                        // shape check is recorded with ERROR_ARGUMENT_INVALID_OPERATORS, but
                        // parsing goes on and the name is still handled as an operator below.
                        if (SimuGeneralMethods.SimuOperators.Where(x => x.OperatorType == OperatorType.HomogeneousFunction).Select(x => x.Name).ToList().Any(x => x.Equals(op)))
                        {
                            bool valid = true;
                            // With fewer than five tokens from the name to the end of the list,
                            // the call is reported at once.
                            if (!(tokenIndex + 5 > tokens.Count))
                            {
                                if (tokens[tokenIndex + 1].Equals("("))
                                {
                                    if (!OperatorHelper.IsOperator(tokens[tokenIndex + 2]))
                                    {
                                        // With a plain first argument the next token must be a
                                        // comma, and a plain second argument must be followed by
                                        // ), so NAME ( a , 2 ) passes while NAME ( a 2 ) fails.
                                        if (tokens[tokenIndex + 3] != ",")
                                        {
                                            valid = false;
                                        }
                                        else if (!OperatorHelper.IsOperator(tokens[tokenIndex + 4]) && tokens[tokenIndex + 5] != ")")
                                        {
                                            valid = false;
                                        }
                                    }
                                }
                                else
                                {
                                    valid = false;
                                }
                            }
                            else
                            {
                                valid = false;
                            }
                            if (!valid)
                            {
                                validationResult.Isvalid = false;
                                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID_OPERATORS"), op));
                            }
                        }
                        // Single-argument functions are expected as NAME ( x ); a bad shape is
                        // reported only when the token two places after the name is not an
                        // operator.
                        if (SimuGeneralMethods.SimuOperators.Where(x => x.OperatorType == OperatorType.SingleArgumentNonBoolFunction).Select(x => x.Name).ToList().Any(x => x.Equals(op)))
                        {
                            if ((tokenIndex + 3 > tokens.Count)
                                || !tokens[tokenIndex + 1].Equals("(")
                                || !tokens[tokenIndex + 3].Equals(")"))
                            {
                                if (!OperatorHelper.IsOperator(tokens[tokenIndex + 2]))
                                {
                                    validationResult.Isvalid = false;
                                    validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_INVALID_OPERATORS"), op));
                                }
                            }
                        }
                        #endregion

                        // A comma ends an argument: the operators above the open "(" are emitted,
                        // so SHL(a + b, 2) gives a b + 2 SHL. The comma never reaches the output.
                        if (op.Equals(","))
                        {
                            // Leaves the ( on the stack for the matching ) to remove.
                            while (opStackMain.Count > 0 && !((string)opStackMain.Peek()).Equals("("))
                            {
                                op = (string)opStackMain.Pop();
                                arrExpr.Add(OperatorHelper.CreateOperator(op, ref validationResult));
                                OpExpression += op;
                            }
                        }
                        else if (op.Equals("("))
                        {
                            // Open brackets are pushed without a precedence check; they act as a
                            // floor that the operator loop below does not pop past.
                            opStackMain.Push(op);
                        }
                        else if (op.Equals(")"))
                        {
                            // A ) with nothing pending has no partner; it is reported and skipped.
                            if (opStackMain.Count == 0)
                            {
                                validationResult.Isvalid = false;
                                validationResult.ErrorMessages.Add(mResourceManager.GetString("ERROR_UNMATCHED_BRACES"));
                                continue;
                            }
                            // Writes out operators until the matching ( is popped; the ( itself is
                            // discarded, so brackets never appear in the output. For ( a + b ) the
                            // + is written when the ) arrives.
                            while (opStackMain.Count > 0)
                            {
                                if ((op = (string)opStackMain.Pop()) == "(") break;
                                if (op != ",")
                                {
                                    var oprtr1 = OperatorHelper.CreateOperator(op, ref validationResult);
                                    arrExpr.Add(oprtr1);
                                    OpExpression += op;

                                    // Emptying the stack before any ( is found means this ) had no
                                    // opening partner, as in a + b ) with + pending.
                                    if (opStackMain.Count == 0)
                                    {
                                        validationResult.Isvalid = false;
                                        validationResult.ErrorMessages.Add(mResourceManager.GetString("ERROR_UNMATCHED_BRACES"));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Shunting-yard step: by OperatorHelper's precedence tests, operators
                            // on the stack that bind at least as tightly as the new one are
                            // written first, so a - b + c becomes a b - c + when - and + rank
                            // equal.
                            if (opStackMain.Count != 0 && !((string)opStackMain.Peek()).Equals("(") && !OperatorHelper.IsHigherPrecOperator(op, (string)opStackMain.Peek()))
                            {
                                while (opStackMain.Count != 0)
                                {
                                    if (!OperatorHelper.IsLowerPrecOperator(op, (string)opStackMain.Peek()) && !OperatorHelper.IsEqualPrecOperator(op, (string)opStackMain.Peek()))
                                    {
                                        break;
                                    }
                                    var topop = (string)opStackMain.Peek();
                                    // A := arriving over a . does not write the . out; it stays
                                    // below the := so the final drain can turn it into storeBit.
                                    if (op.Equals(":=") && topop.Equals("."))
                                    {
                                        break;
                                    }
                                    // Writing a := also writes its held-back target first, so the
                                    // target follows the value as in a b + X :=. With no target
                                    // held, ERROR_LEFT_OPERAND_MISSING is recorded and the := is
                                    // still written.
                                    if (topop.Equals(":="))
                                    {
                                        if (funcMain.Count > 0)
                                        {
                                            var lop = (string)funcMain.Pop();
                                            var lhs = OperandHelper.CreateOperand(lop, VarDataType.Constant, SimuVariables, ref validationResult);
                                            arrExpr.Add(lhs);
                                            OpExpression += lop;
                                        }
                                        else
                                        {
                                            validationResult.Isvalid = false;
                                            validationResult.ErrorMessages.Add(mResourceManager.GetString("ERROR_LEFT_OPERAND_MISSING"));
                                        }
                                    }
                                    else if (topop.Equals("("))
                                    {
                                        // A ( stops the loop, so operators outside a bracket are
                                        // not written before the bracket is closed.
                                        break;
                                    }
                                    topop = (string)opStackMain.Pop();
                                    var oprtr = OperatorHelper.CreateOperator(topop, ref validationResult);
                                    arrExpr.Add(oprtr);
                                    OpExpression += topop;
                                }
                            }
                            // The new operator waits on the stack until a weaker operator, a ), a
                            // comma or the end of input pops it.
                            opStackMain.Push(token);
                        }
                    }
                }
                // End of input: everything left is written in stack order. The first := met here
                // writes every held target at once, so they all come before it.
                while (opStackMain.Count != 0)
                {
                    var op = (string)opStackMain.Pop();
                    if (op.Equals(":="))
                    {
                        if (funcMain.Count > 0)
                        {
                            while (funcMain.Count > 0)
                            {
                                var lop = (string)funcMain.Pop();
                                var lhs = OperandHelper.CreateOperand(lop, VarDataType.Constant, SimuVariables, ref validationResult);
                                arrExpr.Add(lhs);
                                OpExpression += lop;
                            }
                            if (opStackMain.Count != 0)
                            {
                                // A . directly under the := marks the X . n := form: it is dropped
                                // instead of written and f_st is set, so this := and every
                                // operator written after it are created with the bit-store flag.
                                if (((string)opStackMain.Peek()).Equals("."))
                                {
                                    f_st = true;
                                    opStackMain.Pop();
                                }
                            }
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(mResourceManager.GetString("ERROR_LEFT_OPERAND_MISSING"));
                        }
                    }
                    else if (op.Equals("("))
                    {
                        // A ( left at the end had no closing partner.
                        validationResult.Isvalid = false;
                        validationResult.ErrorMessages.Add(mResourceManager.GetString("ERROR_UNMATCHED_BRACES"));
                    }

                    var oprtr = OperatorHelper.CreateOperator(op, ref validationResult, f_st);
                    arrExpr.Add(oprtr);
                    OpExpression += op;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the conversion; its message is recorded and the operands and
                // operators written so far are returned.
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add($"{ex?.Message}");
            }

            storeBit = f_st;
            return arrExpr;
        }

        /// <summary>
        /// Get expression for function variable
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public ArrayList GetFunctionExpression(string token, string fnName)
        {
            // Turns a call written as one token, such as Blk(x,y), into postfix form: the
            // converted arguments in order, followed by the operand for the function variable
            // fnName. Each argument is built with its input parameter's type and must come out
            // with exactly that type.
            ArrayList arrExpr = new ArrayList();
            try
            {
                Operand uArgFunc = null;
                int parameterIndex = 0;
                List<VariableEntry> SimuVariables = SimuGeneralMethods.SimuVariables;
                // First throws when fnName is not a variable Source or its FunctionBlock is not a
                // known function; the catch below turns that into a message and returns the
                // partial list.
                var fVar = SimuGeneralMethods.SimuVariables.First(v => v.Source.Equals(fnName));
                var fun = SimuGeneralMethods.SimuFunctions.First(f => f.Name.Equals(fVar.FunctionBlock));
                uArgFunc = OperandHelper.CreateOperand(fnName, VarDataType.Constant, SimuVariables, ref validationResult);

                // The character right after the name must be ( and the last one ), as in Blk(x,y);
                // Blk x,y) and Blk(x,y are reported here, but parsing continues.
                if (!(token.Length > fVar.Source.Length && token.ElementAt(fVar.Source.Length).ToString().Equals("(")))
                {
                    validationResult.Isvalid = false;
                    validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_MISSING_BRACES"), "("));
                }
                if (!(token.ElementAt(token.Length - 1).ToString().Equals(")")))
                {
                    validationResult.Isvalid = false;
                    validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_MISSING_BRACES"), ")"));
                }
                string[] parms = null;
                // Takes the text between the brackets: for Blk(x,y) the name length is 3, so the
                // substring starts at 4 with length 8 - 5 = 3, giving x,y and two parameters.
                // Blk() yields one empty parameter, and the parts are not trimmed.
                if (token.Length >= fVar.Source.Length + 2)
                    parms = token.Substring(fVar.Source.Length + 1, token.Length - (fVar.Source.Length + 2))
                                 .Split(',');
                // The argument count must match the function's input parameters; on a mismatch no
                // argument is built and only the function operand is added.
                if (parms == null || parms.Length != fun.InputParam.Count)
                {
                    validationResult.Isvalid = false;
                    validationResult.ErrorMessages.Add(mResourceManager.GetString("ERROR_INVALID_NUMBER_OF_ARGUMENTS"));
                }
                else
                {
                    Operand operand = null;
                    foreach (var param in parms)
                    {
                        // An empty part, as in Blk(x,), is reported as an argument mismatch
                        // showing the expected type and either the previous argument's type or the
                        // empty text; the position still advances.
                        if (string.IsNullOrEmpty(param))
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_MISMATCH"), (parameterIndex + 1), fun.InputParam.Count > parameterIndex ? fun.InputParam[parameterIndex].Type.ToString() : VarDataType.Constant.ToString(), operand != null ? operand.OperandType.ToString() : "'" + param + "'"));
                            parameterIndex++;
                            continue;
                        }
                        // The expected type is passed in so that a literal can take it; an operand
                        // that still differs, or a null result, is reported with its 1-based
                        // position, and the entry stays in the list.
                        operand = OperandHelper.CreateOperand(param, fun.InputParam[parameterIndex].Type, SimuVariables, ref validationResult);
                        arrExpr.Add(operand);
                        if (operand == null || operand.OperandType != fun.InputParam[parameterIndex].Type)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_ARGUMENT_MISMATCH"), (parameterIndex + 1), fun.InputParam.Count > parameterIndex ? fun.InputParam[parameterIndex].Type.ToString() : VarDataType.Constant.ToString(), operand != null ? operand.OperandType.ToString() : "'" + param + "'"));
                        }
                        parameterIndex++;
                    }
                }
                // The function operand goes last so that, in postfix order, it follows the
                // arguments it consumes.
                arrExpr.Add(uArgFunc);
            }
            catch (Exception ex)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add($"{ex?.Message}");
            }
            return arrExpr;
        }

        /// <summary>
        /// Method to check if expression has only operators arranged properly? 
        /// X := 1, -X := 1 , X := 1 + 1 OR X := -5
        /// </summary>
        /// <param name="arrExpr"></param>
        /// <returns></returns>
        private bool ReevaluateConstOperand(ref ArrayList arrExpr)
        {
            // Decides whether a plain assignment can be typed as a whole. It returns true only
            // when the list has no boolean or comparison operator, ends with a Variable or
            // Argument target followed by a homogeneous operator, and every other variable or
            // argument has the target's type. Then every Constant operand is converted in place to
            // the target's type, and EvaluateRPN skips the pairwise literal conversion.
            try
            {
                bool IsValidOperation = false;
                List<string> logicOp1 =
                    SimuGeneralMethods.SimuOperators.Where(x => x.OperatorType == OperatorType.BooleanOperator).Select(x => x.Name).ToList();
                List<string> arithmeticOps =
                  SimuGeneralMethods.SimuOperators.Where(x => x.OperatorType == OperatorType.HomogeneousOperator).Select(x => x.Name).ToList();

                // The filter leaves := out of this list, so an assignment alone does not block the
                // check.
                List<string> excludeAssignLOp = SimuGeneralMethods.SimuOperators.Where(x => x.OperatorType == OperatorType.ComparisonOperator && x.Name != ":=").Select(x => x.Name).ToList();

                foreach (var item in arrExpr)
                {
                    if (item is IOperator)
                    {
                        if (logicOp1.Contains(((Operator)item).Value) || excludeAssignLOp.Contains(((Operator)item).Value))
                        {
                            IsValidOperation = true;
                            return false;
                        }
                    }
                }
                Operand assignOperand = null;
                ArrayList cloneArrExpr = new ArrayList(arrExpr);
                bool hasOnlyAssignOp = false;
                // The last two items must be the target and then the operator, as in 5 X :=; Count
                // - 2 >= 0 guards lists with fewer than two items.
                if (!IsValidOperation && arrExpr.Count - 2 >= 0)
                {

                    var lastelement = arrExpr[arrExpr.Count - 1];
                    var secondLastElement = arrExpr[arrExpr.Count - 2];
                    if (lastelement is Operator && arithmeticOps.Any(x => x.Equals(((Operator)lastelement).Value)) && secondLastElement is Operand)
                    {
                        if ((((Operand)secondLastElement).Category == OperandCategory.Variable) || ((Operand)secondLastElement).Category == OperandCategory.Argument)
                        {
                            // The copy without the final target and operator is what the type
                            // check below looks at.
                            cloneArrExpr.RemoveRange(arrExpr.Count - 2, 2);
                            assignOperand = (Operand)secondLastElement;
                            hasOnlyAssignOp = true;
                        }
                    }
                }
                if (!hasOnlyAssignOp)
                {
                    return false;
                }
                // Check for Const with Const equation
                bool isConstAndConstEquation = true;
                List<Operand> opArrExpr = new List<Operand>();
                if (hasOnlyAssignOp)
                {
                    // Collects every remaining variable or argument; if there are none, the right
                    // side is all constants, as in X := 1 + 1.
                    foreach (var item in cloneArrExpr)
                    {
                        if (item as Operand != null)
                        {
                            if (((Operand)item).Category == OperandCategory.Variable || ((Operand)item).Category == OperandCategory.Argument)
                            {
                                opArrExpr.Add((Operand)item);
                                isConstAndConstEquation = false;
                            }
                        }
                    }
                }
                // Variables are accepted too when each has exactly the target's type, as in X := Y
                // + 1 with X and Y both Int.
                if (!isConstAndConstEquation && opArrExpr.All(x => x.OperandType == assignOperand.OperandType))
                {
                    isConstAndConstEquation = true;
                }
                if (isConstAndConstEquation)
                {
                    // Each Constant in the full list is passed to ChangeTypeTo, which changes the
                    // operand object itself and returns that same object, so the list needs no
                    // update. A failed conversion is recorded there, and true is still returned.
                    // For X := 5 with X an Int, the 5 becomes an Int16 value typed Int.
                    foreach (var item in arrExpr)
                    {
                        Operand opConst = item as Operand;
                        if (opConst != null && opConst.Category == OperandCategory.Constant)
                        {
                            Operand operand = opConst;
                            Operand clone = ChangeTypeTo(ref operand, assignOperand, ref validationResult);
                            if (clone != null)
                            {
                                operand = clone;
                            }

                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add($"{ex?.Message}");
            }
            return false;
        }

        private void RearrangeExpressionForPositiveNegativeRules(ref ArrayList arrFinalExpr)
        {

        }


        /// <summary>
        /// Validate if it is a operator precedence
        /// </summary>
        /// <param name="currentIndex"></param>
        /// <param name="m_strarrTokens"></param>
        /// <returns></returns>
        private bool CheckIFOperandHasValidOperatorToPerform(int currentIndex, List<string> m_strarrTokens)
        {
            // Returns true when the token after or before currentIndex is an operator; the first
            // test needs currentIndex + 2 <= Count, that is, a next token exists, and the second
            // needs a previous one. In a + b both names pass, while a lone a has no neighbour and
            // gets false.
            bool isValidOperation = false;
            if ((currentIndex + 2) <= m_strarrTokens.Count)
                if (OperatorHelper.IsOperator(m_strarrTokens[currentIndex + 1])) isValidOperation = true;
            if ((currentIndex - 1) >= 0)
                if (OperatorHelper.IsOperator(m_strarrTokens[currentIndex - 1])) isValidOperation = true;
            return isValidOperation;
        }

        public string Convert2String(ArrayList arrExpr)
        {
            // Joins each item's ToString with no separator; null items add nothing.
            string strValue = string.Empty;
            foreach (var op in arrExpr)
            {
                strValue += op?.ToString();
            }
            return strValue;
        }

        /// <summary>
        /// Evaluates the RPN expression <paramref name="arrExpr"/>.
        /// </summary>
        /// <param name="arrExpr"></param>
        /// <returns></returns>
        public object EvaluateRPN(ref ArrayList arrExpr)
        {
            // Runs the postfix list only to check types: operands are pushed, and each operator
            // pops its operands and pushes a placeholder from ValidateForEvaluation that carries
            // the result type with the value 0 or false. The returned value is that placeholder's
            // value, or null on any error, so callers learn the outcome from validationResult.
            // Literal operands and assignment targets in the list are changed in place along the
            // way.
            try
            {
                // Called before the loop so that, when the whole assignment was already typed, the
                // pairwise conversion below is skipped.
                bool reevaluateConstOperand = ReevaluateConstOperand(ref arrExpr);

                RearrangeExpressionForPositiveNegativeRules(ref arrExpr);

                var stack = new Stack();
                int nIndex = 0;
                foreach (var o in arrExpr)
                {
                    nIndex++;

                    bool? IsConstantOperandUpdated = null;
                    // Null entries, such as a failed argument from GetFunctionExpression, are
                    // skipped.
                    if (o == null) continue;

                    if (o is IOperand)
                    {
                        stack.Push(o);
                        continue;
                    }
                    if (o is IOperator currOp)
                    {
                        Operand rhs;
                        // Unary operators take one operand: rhs stays null and only lhs is popped.
                        // Binary ones pop the top as rhs first, so for a b - the rhs is b and the
                        // lhs is a.
                        if (((Operator)o).OperatorFormulaType == OperatorFormulaType.Unary)
                        {
                            rhs = null;
                        }
                        else
                        {
                            // An operator with too few operands, such as a + with only one operand
                            // before it, is reported near that operator and evaluation stops with
                            // null.
                            if (stack.Count == 0)
                            {
                                validationResult.Isvalid = false;
                                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_IVALIDSYNTAXT_NEAR"), currOp.ToString()));
                                return null;
                            }
                            rhs = (Operand)stack.Pop();
                        }
                        if (stack.Count == 0)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_IVALIDSYNTAXT_NEAR"), currOp.ToString()));
                            return null;
                        }
                        Operand lhs = (Operand)stack.Pop();
                        // When the assignment was not typed as a whole, a literal paired with a
                        // typed operand takes that operand's type; null means the conversion
                        // failed and stops evaluation.
                        if (!reevaluateConstOperand)
                        {
                            IsConstantOperandUpdated = UpdateConstOperandType(currOp, ref lhs, ref rhs, ref validationResult);
                            if (IsConstantOperandUpdated == null) return null;
                        }
                        var result = ValidateForEvaluation(currOp, lhs, rhs, ref validationResult);
                        if (result == null)
                        {
                            return null;
                        }
                        // A bit-field := whose remaining operand below is Boolean removes that
                        // operand too and pushes nothing, so a three-operand bit store leaves the
                        // stack empty; other operators push their placeholder result.
                        if (currOp is BitFieldOperator && ((Operator)currOp).Value.Equals(":=") && ((Operand)stack.Peek()).OperandType == VarDataType.Boolean)
                        {
                            stack.Pop();
                        }
                        else
                        {
                            stack.Push(result);
                        }

                    }
                }
                // More than one value left means operands without an operator between them.
                // Stack.ToArray lists the top first, so element 1 is the operand just below the
                // top, and its name goes into ERROR_OPERATOR_MISSING.
                if (stack.Count > 1)
                {
                    Operand oprtr = (Operand)stack.ToArray().ElementAt(1);
                    validationResult.Isvalid = false;
                    validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_OPERATOR_MISSING"), oprtr?.Name));
                    return null;
                }
                // An empty list gives null without an error.
                return stack.Count > 0 ? ((Operand)stack.Pop()).Value : null;
            }
            catch (Exception ex)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add($"{ex?.Message}");
                return null;
            }
        }

        /// <summary>
        /// Checks one operator against its operands through OperandHelper.IsValidOperand, then
        /// returns a placeholder operand whose OperandType is the result type; the first matching
        /// operator class decides. It also sets op.Type, which GetInstruction later turns into the
        /// instruction's data type, and for assignments it marks the target operand. Combinations
        /// that no class below handles give ERROR_UNSUPPORTED_OPERATION and null.
        /// </summary>
        public IOperand ValidateForEvaluation(IOperator _op, IOperand lhs, IOperand rhs, ref ValidationResult validationResult)
        {
            Operator op = (Operator)_op;

            if (!OperandHelper.IsValidOperand(op, lhs, rhs, ref validationResult))
            {
                return null;
            }

            // A Time on the right decides the operator's type; otherwise the left operand's type
            // is used.
            op.Type = rhs != null && ((Operand)rhs).OperandType == VarDataType.Time ? ((Operand)rhs).OperandType : ((Operand)lhs).OperandType;

            // Arithmetic keeps the left operand's type, so the result of a + b has a's type;
            // comparison results are always Boolean.
            if (op is ArithmeticOperator)
            {
                object val = 0;
                return new IntOperand(val.ToString(), val) { OperandType = ((Operand)lhs).OperandType };
            }
            if (op is ComparisonOperator)
            {
                object val = false;
                return new BoolOperand(val.ToString(), val) { OperandType = VarDataType.Boolean };
            }
            // A conditional operator needs a BoolOperand on its left; any other left side falls
            // through to the checks below and, with no match, to the unsupported-operation error.
            if (op is ConditionalOperator)
            {
                if (lhs is BoolOperand)
                {
                    object val = false;
                    return new BoolOperand(val.ToString(), val) { OperandType = VarDataType.Boolean };
                }
            }
            // Logical operators give a Boolean result for a Boolean left operand and otherwise a
            // placeholder of the left type, so a logical operator on two Words stays a Word.
            if (op is LogicalOperator)
            {
                if (lhs is BoolOperand)
                {
                    object val = false;
                    return new BoolOperand(val.ToString(), val) { OperandType = ((Operand)lhs).OperandType };
                }
                object val1 = 0;
                return new IntOperand(val1.ToString(), val1) { OperandType = ((Operand)lhs).OperandType };
            }
            if (op is ShiftAndRotateOperator)
            {
                object val = 0;
                return new IntOperand(val.ToString(), val) { OperandType = ((Operand)lhs).OperandType };
            }
            // Each ANY_TO_ conversion yields its named target type; a name not listed falls
            // through to the remaining checks.
            if (op is ConversionTypeOperator)
            {
                object val = 0;
                switch (op.Value)
                {
                    case "ANY_TO_BOOL":
                        val = false;
                        return new BoolOperand(val.ToString(), val) { OperandType = VarDataType.Boolean };
                    case "ANY_TO_USINT":
                        return new IntOperand(val.ToString(), val) { OperandType = VarDataType.USInt };
                    case "ANY_TO_BYTE":
                        return new IntOperand(val.ToString(), val) { OperandType = VarDataType.Byte };
                    case "ANY_TO_UINT":
                        return new IntOperand(val.ToString(), val) { OperandType = VarDataType.UInt };
                    case "ANY_TO_WORD":
                        return new IntOperand(val.ToString(), val) { OperandType = VarDataType.Word };
                    case "ANY_TO_UDINT":
                        return new IntOperand(val.ToString(), val) { OperandType = VarDataType.UDInt };
                    case "ANY_TO_DWORD":
                        return new IntOperand(val.ToString(), val) { OperandType = VarDataType.DWord };
                    case "ANY_TO_SINT":
                        return new IntOperand(val.ToString(), val) { OperandType = VarDataType.SInt };
                    case "ANY_TO_INT":
                        return new IntOperand(val.ToString(), val) { OperandType = VarDataType.Int };
                    case "ANY_TO_DINT":
                        return new IntOperand(val.ToString(), val) { OperandType = VarDataType.DInt };
                }
            }
            // rhs is the stack top, which for a b + X := is the target X. Setting its OperandType
            // to AssignmentConstant changes that operand object in the postfix list, so
            // GetInstruction later writes it as a BitAssignment in the XF14 format.
            if (op is AssignmentOperator)
            {
                op.Type = rhs != null && ((Operand)rhs).OperandType == VarDataType.Time ? ((Operand)rhs).OperandType : ((Operand)lhs).OperandType;
                ((Operand)rhs).OperandType = VarDataType.AssignmentConstant;
                if (lhs is BoolOperand)
                {
                    object val = false;
                    return new BoolOperand(val.ToString(), val) { OperandType = ((Operand)lhs).OperandType };
                }
                object val1 = 0;
                return new IntOperand(val1.ToString(), val1) { OperandType = ((Operand)lhs).OperandType };
            }
            // Bit-field operators take the left operand's type; their := marks the stack-top
            // operand as the assignment target, just as plain assignment does, and the result is
            // always a Boolean-typed placeholder.
            if (op is BitFieldOperator)
            {
                op.Type = ((Operand)lhs).OperandType;
                if (op.Value.Equals(":="))
                {
                    ((Operand)rhs).OperandType = VarDataType.AssignmentConstant;
                }
                object val = 0;
                return new IntOperand(val.ToString(), val) { OperandType = VarDataType.Boolean };
            }
            validationResult.Isvalid = false;
            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_UNSUPPORTED_OPERATION"), op.Value));
            return null;
        }

        /// <summary>
        /// If a operation is being performed between different types "Int and DInt" the const operand is updated with var value.
        /// Ex: IF AnalogIn0 <= 5 THEN  -> where AnalogIn0 is AnaBool and 5 const. is updated with AnaBool.
        /// </summary>
        /// <param name="oprtr"></param>
        /// <param name="op1"></param>
        /// <param name="op2"></param>
        /// <returns></returns>
        private bool? UpdateConstOperandType(IOperator oprtr, ref Operand op1, ref Operand op2, ref ValidationResult validationResult)
        {
            // Works only for arithmetic, comparison and bit-field operators whose two operands
            // both implement IArithmeticOperations and differ in type. A literal is recognised by
            // its Name equalling its value's text, as for 5. Returns true when one side was
            // converted, false when nothing changed, and null after a recorded failure, which
            // makes EvaluateRPN stop.
            bool hasChanges = false;
            try
            {

                if (oprtr is ArithmeticOperator || oprtr is ComparisonOperator || oprtr is BitFieldOperator)
                {
                    if (op1 is IArithmeticOperations && op2 is IArithmeticOperations && op1.OperandType != op2.OperandType)
                    {
                        // When neither side is a literal, two differently typed named operands
                        // meet, and ERROR_TYPE_MISMATCH is the result.
                        if (op1.Name.ToString().Equals(op1.Value.ToString()) || op2.Name.ToString().Equals(op2.Value.ToString()))
                        {
                            // Exactly one literal, here on the left: only that side is converted
                            // to the other side's type.
                            if (op1.Name.ToString().Equals(op1.Value.ToString()) && !op2.Name.ToString().Equals(op2.Value.ToString()))
                            {
                                var operand = ChangeTypeTo(ref op1, op2, ref validationResult);
                                if (operand != null)
                                {
                                    op1 = operand;
                                    hasChanges = true;
                                }
                                else
                                {
                                    validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_TYPE_MISMATCH"), ((Operator)oprtr).Value));
                                    return null;
                                }
                            }
                            else if (!op1.Name.ToString().Equals(op1.Value.ToString()) && op2.Name.ToString().Equals(op2.Value.ToString()))
                            {
                                // Here the right side is the literal: for a + 300 with a an SInt,
                                // 300 does not fit an SByte, so ChangeTypeTo records
                                // ERROR_OUTSIDE_RANGE and ERROR_TYPE_MISMATCH follows.
                                var operand = ChangeTypeTo(ref op2, op1, ref validationResult);
                                if (operand != null)
                                {
                                    op2 = operand;
                                    hasChanges = true;
                                }
                                else
                                {
                                    validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_TYPE_MISMATCH"), ((Operator)oprtr).Value));
                                    return null;
                                }
                            }
                            else
                            {
                                // Both sides are literals: the right one is converted to the
                                // left's type first, and only if that fails the left to the
                                // right's; a message from the failed first try stays recorded, and
                                // if both fail, false is returned.
                                var operand = ChangeTypeTo(ref op2, op1, ref validationResult);
                                if (operand != null)
                                {
                                    op2 = operand;
                                    hasChanges = true;
                                }
                                else
                                {
                                    operand = ChangeTypeTo(ref op1, op2, ref validationResult);
                                    if (operand != null)
                                    {
                                        op1 = operand;
                                        hasChanges = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_TYPE_MISMATCH"), ((Operator)oprtr).Value));
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add($"{ex?.Message}");
                return null;
            }
            return hasChanges;
        }

        /// <summary>
        /// Converts op1's Value to the CLR type matching op2's OperandType and then gives op1 that
        /// OperandType. It changes op1 itself and returns it, or returns null after recording a
        /// range, time or format error. A Boolean-typed op1 may only meet a bool value and the
        /// reverse, so a Boolean operand against an integer value is reported as out of range.
        /// </summary>
        private Operand ChangeTypeTo(ref Operand op1, Operand op2, ref ValidationResult validationResult)
        {
            bool isModifiable = true;
            Operand modifiable = op1;
            Operand convertFrom = op2;
            try
            {
                // x1 asks whether op1 is typed Boolean and x2 whether op2 holds a bool value; a
                // mismatch either way is sent to the out-of-range message by throwing
                // OverflowException.
                var x1 = (modifiable?.OperandType == VarDataType.Boolean);
                var x2 = convertFrom?.Value is Boolean;
                if (x1 != x2)
                {
                    throw new OverflowException();
                }
                // Convert.ChangeType throws OverflowException for values outside the target range,
                // such as 70000 to UInt16, and FormatException for text it cannot parse; both
                // become messages below.
                switch (convertFrom.OperandType)
                {
                    case VarDataType.Boolean:
                        modifiable.Value = Convert.ChangeType(modifiable.Value, typeof(Boolean));
                        break;
                    case VarDataType.Byte:
                    case VarDataType.USInt:
                        modifiable.Value = Convert.ChangeType(modifiable.Value, typeof(Byte));
                        break;
                    case VarDataType.SInt:
                        modifiable.Value = Convert.ChangeType(modifiable.Value, typeof(SByte));
                        break;
                    case VarDataType.Int:
                        modifiable.Value = Convert.ChangeType(modifiable.Value, typeof(Int16));
                        break;
                    case VarDataType.DInt:
                        modifiable.Value = Convert.ChangeType(modifiable.Value, typeof(Int32));
                        break;
                    case VarDataType.Word:
                    case VarDataType.UInt:
                        modifiable.Value = Convert.ChangeType(modifiable.Value, typeof(UInt16));
                        break;
                    case VarDataType.DWord:
                    case VarDataType.UDInt:
                        modifiable.Value = Convert.ChangeType(modifiable.Value, typeof(UInt32));
                        break;

                    case VarDataType.Time:
                        // For Time, the value must parse as a uint. When it does but the operand's
                        // name is not valid time text for IsValidTime, the value is converted but
                        // the type is left unchanged.
                        var result = SimuGeneralMethods.IsValidTime(modifiable.Name, true);
                        bool isValid = result.Item1;
                        if (uint.TryParse(modifiable?.Value.ToString(), out uint ms))
                        {
                            modifiable.Value = Convert.ChangeType(modifiable.Value, typeof(uint));
                            if (!isValid)
                                isModifiable = false;
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_OUTSIDE_RANGE_TIME"), modifiable.Value, convertFrom.OperandType));
                            return null;
                        }
                        break;
                    // Constant kinds and unlisted types leave the value as it is; the type is
                    // still copied below.
                    case VarDataType.Constant:
                    case VarDataType.AssignmentConstant:
                        break;
                    default:
                        break;
                }
            }
            catch (OverflowException)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_OUTSIDE_RANGE"), modifiable.Value, convertFrom.OperandType));
                return null;
            }
            catch (FormatException)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_NOT_RECOG_FORMAT"), modifiable.Value.GetType().Name, modifiable.Value));
                return null;
            }

            // The type is copied only when a value exists and the Time check did not object.
            if (modifiable.Value != null && isModifiable)
            {
                modifiable.OperandType = convertFrom.OperandType;
            }

            return modifiable;
        }

        /// <summary>
        /// Maps one postfix item to an encoded instruction. Operands are looked up in order:
        /// function output parameters first, then project variables by Source, and anything else is
        /// a literal; operators are matched by OperatorType and name. Returns null for null or
        /// unrecognised items and after an exception, and isSvar moves the operator id up by one.
        /// </summary>
        internal Instructions GetInstruction(object token, List<Parameter> fnParams, bool isSvar)
        {
            try
            {
                if (token == null) return null;
                if (token is IOperand)
                {
                    var instruction = new Instructions();
                    var dataType = SimuGeneralMethods.SimuDatatypes.FirstOrDefault(x => x.DataType == ((Operand)token).OperandType);
                    // An unmatched data type falls back to DEFAULT_ID.
                    instruction.DataTypeID = dataType?.Id ?? DEFAULT_ID;
                    if (fnParams != null && fnParams.Any(f => f.Name.Equals(((Operand)token).Name)))
                    {
                        // A function output such as Blk.Q is a Parameter whose value is the index
                        // set in GenerateUvarRecordsStruct; as an assignment target it is a
                        // BitAssignment instead.
                        instruction.InstructionTypeID = ((Operand)token).OperandType == VarDataType.AssignmentConstant ? ((int)InstructionType.BitAssignment) : (int)InstructionType.Parameter;//Parm
                        instruction.Value = fnParams.First(f => f.Name.Equals(((Operand)token).Name)).Value;
                    }
                    else if (SimuGeneralMethods.SimuVariables != null && SimuGeneralMethods.SimuVariables.Any(x => x.Source.Equals(((Operand)token).Name)))
                    {
                        if (((Operand)token).OperandType == VarDataType.Function)
                        {
                            instruction.InstructionTypeID = (int)InstructionType.FunctionCall; //functioncall
                            // A function variable is called by its position among the
                            // Function-class variables, so the second such variable gets 1.
                            instruction.Value = SimuGeneralMethods.SimuVariables.FindAll(x => x.Class == VarClass.Function).IndexOf(SimuGeneralMethods.SimuVariables.First(v => v.Source.Equals(((Operand)token).Name)));
                        }
                        else
                        {
                            // Targets marked AssignmentConstant become BitAssignment,
                            // Argument-category operands Argument, and others Variable; all carry
                            // the variable's LocalIndex.
                            instruction.InstructionTypeID = ((Operand)token).OperandType == VarDataType.AssignmentConstant ? ((int)InstructionType.BitAssignment) : ((Operand)token).Category == OperandCategory.Argument ? (int)InstructionType.Argument : (int)InstructionType.Variable;
                            instruction.Value = SimuGeneralMethods.SimuVariables.First(x => x.Source.Equals(((Operand)token).Name)).LocalIndex;
                        }

                    }
                    else
                    {
                        // Literals are written as BitAssignment with their own value, the same
                        // kind that the conditional placeholders use.
                        instruction.InstructionTypeID = (int)InstructionType.BitAssignment; //Constant.
                        instruction.Value = ((Operand)token).Value;
                    }
                    // Targets and function parameters always use the XF14 format; other operands
                    // let SetXfType choose from type, kind and value.
                    instruction.XFType = ((Operand)token).OperandType == VarDataType.AssignmentConstant || instruction.InstructionTypeID == (int)InstructionType.Parameter ?
                       InstructionFormatType.XF14 : SimuGeneralMethods.SetXfType(dataType, instruction.InstructionTypeID, instruction.Value);
                    return instruction;
                }

                if (token is IOperator)
                {
                    var instruction = new Instructions();
                    var operatorType = SimuGeneralMethods.SimuOperators.FirstOrDefault(x => x.OperatorType == ((Operator)token).OperatorType && x.Name.Equals(((Operator)token).Value));
                    // op.Type was set in ValidateForEvaluation; an operator without a type falls
                    // back to the first data type.
                    var dataType = SimuGeneralMethods.SimuDatatypes.FirstOrDefault(x => ((Operator)token).Type != null && x.DataType == ((Operator)token).Type) ?? SimuGeneralMethods.SimuDatatypes.FirstOrDefault();
                    instruction.InstructionTypeID = (int)InstructionType.Operator;
                    instruction.DataTypeID = dataType?.Id ?? DEFAULT_ID;
                    // An unknown operator gets DEFAULT_ID. For an assignment to an argument isSvar
                    // is true and the next id is used, so an operator id of 5 is written as 6.
                    instruction.Value = operatorType != null ? isSvar ? operatorType.OpeartorId + 1 : operatorType.OpeartorId : DEFAULT_ID;
                    instruction.XFType = SimuGeneralMethods.SetXfType(dataType, instruction.InstructionTypeID, instruction.Value);

                    return instruction;
                }
            }
            catch (Exception ex)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add($"{ex?.Message}");
            }
            return null;
        }

        /// <summary>
        /// Encodes each program that has instructions into its program record: address, CRC,
        /// instruction count, then the instructions. Each call rebuilds all such programs, and when
        /// no error has been recorded it goes on to the file description records.
        /// </summary>
        internal void GenerateProgramRecordStruct()
        {
            foreach (var program in SimuGeneralMethods.SimuPrograms)
            {
                List<byte> programRecord;
                byte[] fileRecordAddress = new byte[2]; byte[] crc32 = new byte[4];
                byte[] fileRecordNoInstructions = new byte[2]; byte[] bytesforRecord = new byte[] { };

                if (program.Instructions != null && program.Instructions.Count > 0)
                {
                    programRecord = new List<byte>();
                    bool isValid = true;
                    try
                    {
                        // SETUP programs use the base address; others add their program Id, so
                        // program 3 gets DefaultFileAddress + 3.
                        fileRecordAddress = (program.Type) == ProgramType.SETUP ?
                                            BitConverter.GetBytes(DefaultFileAddress) : BitConverter.GetBytes((ushort)(DefaultFileAddress + program.Id));
                        // The count is the number of list entries, null entries skipped below
                        // included.
                        fileRecordNoInstructions = BitConverter.GetBytes((ushort)program.Instructions.Count);

                        int rowIndex = 0;
                        foreach (var instr in program.Instructions)
                        {
                            // rowIndex is raised first, so program.Instructions[rowIndex] below is
                            // the next instruction.
                            rowIndex++;
                            List<byte> byteOfInstruction = new List<byte>(), byteOfData = new List<byte>();

                            if (instr == null)
                                continue;

                            InstructionFormatType XFType = instr.XFType;
                            ushort DataTypeID = (ushort)instr.DataTypeID;
                            // An XF40 instruction whose data type is the one named by the
                            // LBL_INDEX resource is encoded with the next instruction's format and
                            // data type; any other XF40 falls to the error case.
                            if (XFType == InstructionFormatType.XF40 && program.Instructions.Count > rowIndex && program.Instructions[rowIndex] != null
                                && instr.DataTypeID == SimuGeneralMethods.SimuDatatypes.First(x => x.Name.Equals(mResourceManager.GetString("LBL_INDEX"))).Id)
                            {
                                XFType = program.Instructions[rowIndex].XFType;
                                DataTypeID = (ushort)program.Instructions[rowIndex].DataTypeID;
                            }

                            switch (XFType)
                            {
                                case InstructionFormatType.XF14:
                                    // XF14 packs a whole instruction into one 16-bit word: 2 bits
                                    // of instruction type, 4 bits of data type and 10 bits of
                                    // value, so type 1, data type 3 and value 5 give 01 0011
                                    // 0000000101.
                                    byteOfData = SimuGeneralMethods.GetByteData(instr.Value, DataTypeID, out sbyte liData);
                                    string strVavalue;
                                    // For data type id 7 the signed byte from GetByteData is
                                    // widened to 16 bits by Convert.ToString and its low 10 bits
                                    // are kept, so -3 is stored as 1111111101; other types use the
                                    // first data byte, zero-padded to 10 bits.
                                    if (DataTypeID == 7)
                                    {
                                        string bvalue = Convert.ToString(liData, 2);
                                        if (bvalue.Length > 10)
                                        {
                                            strVavalue = bvalue.Substring(bvalue.Length - 10, 10);
                                        }
                                        else
                                        {
                                            strVavalue = bvalue.PadLeft(10, '0');
                                        }
                                    }
                                    else
                                    {
                                        strVavalue = Convert.ToString(byteOfData[0], 2).PadLeft(10, '0');
                                    }

                                    string strInstruction =
                                    Convert.ToString(instr.InstructionTypeID, 2).PadLeft(2, '0') + Convert.ToString(instr.DataTypeID, 2).PadLeft(4, '0') + strVavalue;
                                    // The word is written low byte first: 0100110000000101 becomes
                                    // 0x05 and then 0x4C. The fields keep this layout only while
                                    // the instruction type fits 2 bits and the data type id fits
                                    // 4.
                                    byteOfInstruction.Add(Convert.ToByte(strInstruction.Substring(8, 8), 2));
                                    byteOfInstruction.Add(Convert.ToByte(strInstruction.Substring(0, 8), 2));
                                    break;
                                // XF3a and XFb write the data type byte, then the 2-bit
                                // instruction type followed by a fixed 6-bit tag, 111100 or
                                // 111101, then the value bytes that GetByteData makes for the
                                // possibly substituted data type.
                                case InstructionFormatType.XF3a:
                                    byteOfInstruction.Add(Convert.ToByte(instr.DataTypeID));
                                    byteOfInstruction.Add(Convert.ToByte(Convert.ToString(instr.InstructionTypeID, 2).PadLeft(2, '0') + "111100", 2));
                                    byteOfData = SimuGeneralMethods.GetByteData(instr.Value, DataTypeID, out sbyte s1Data);
                                    byteOfInstruction.AddRange(byteOfData);
                                    break;
                                case InstructionFormatType.XFb:
                                    byteOfInstruction.Add(Convert.ToByte(instr.DataTypeID));
                                    byteOfInstruction.Add(Convert.ToByte(Convert.ToString(instr.InstructionTypeID, 2).PadLeft(2, '0') + "111101", 2));
                                    byteOfData = SimuGeneralMethods.GetByteData(instr.Value, DataTypeID, out sbyte p1Data);
                                    byteOfInstruction.AddRange(byteOfData);
                                    break;
                                case InstructionFormatType.XF40:

                                // An unknown format stops this program's encoding; the record is
                                // still assembled from the instructions done so far.
                                default:
                                    validationResult.Isvalid = false;
                                    validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("INVALID_STORAGE_SIZE"), XFType));
                                    isValid = false;
                                    break;
                            }
                            if (!isValid)
                                break;// probably error on instruction incomplete
                            bytesforRecord = SimuGeneralMethods.CombineByteArrays(bytesforRecord, byteOfInstruction.ToArray());
                        }
                    }
                    catch (Exception ex)
                    {
                        validationResult.Isvalid = false;
                        validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_FIlE_RECORD"), ex?.Message));
                    }

                    // The CRC, seeded with uint.MaxValue, covers address, count and instruction
                    // bytes; it is then placed between address and count in the stored record.
                    crc32 = BitConverter.GetBytes(SeldelinCrc32.SeldelinComputeCrc(SimuGeneralMethods.CombineByteArrays
                        (fileRecordAddress, fileRecordNoInstructions, bytesforRecord), uint.MaxValue));


                    programRecord.AddRange(fileRecordAddress);
                    programRecord.AddRange(crc32); programRecord.AddRange(fileRecordNoInstructions);
                    programRecord.AddRange(bytesforRecord);
                    program.FileRecordBytes = programRecord;
                }
            }
            // The file description needs this record's size, so it is rebuilt after each program
            // record pass.
            if (validationResult.Isvalid)
                GenerateFileDescriptionRecordStruct();
        }
        /// <summary>
        /// For each non-SETUP program, lists one Parameter for each output of every Function-typed
        /// variable, named variable, dot and output, such as Blk.Q and Blk.ET, with the output's
        /// type and no value yet. It then starts GenerateUvarRecordsStruct, which gives these
        /// parameters their indices.
        /// </summary>
        internal void FillFunctionOutParameters()
        {
            try
            {
                foreach (var program in SimuGeneralMethods.SimuPrograms)
                {
                    if (program.Type != ProgramType.SETUP)
                    {
                        if (SimuGeneralMethods.SimuVariables != null)
                        {
                            program.FunctionOutParams = new List<Parameter>();
                            var funVars = SimuGeneralMethods.SimuVariables.FindAll(x => x.Type == VarDataType.Function);
                            foreach (var varType in funVars)
                            {
                                // First throws for a variable whose FunctionBlock names no
                                // function; the catch records ERROR_FN_OUT_RECORD and the chain
                                // stops there.
                                foreach (var param in SimuGeneralMethods.SimuFunctions.First(f => f.Name.Equals(varType.FunctionBlock)).OutputParam)
                                {
                                    program.FunctionOutParams.Add(new Parameter() { Name = varType.Source + "." + param.Name, Type = param.Type });
                                }
                            }
                        }
                    }
                }
                // The variable records number the output parameters, so this step has to come
                // after the lists above are complete.
                GenerateUvarRecordsStruct();
            }
            catch (Exception ex)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_FN_OUT_RECORD"), ex?.Message));
            }
        }

        /// <summary>
        /// Generation of Uninitialized variable record
        /// </summary>
        internal void GenerateUvarRecordsStruct()
        {
            // For each non-SETUP program, builds one record per variable type from the
            // Variable-class entries, then empty records for output types that no variable uses.
            // Each record is address, CRC, total count, initialized count, the initialized values,
            // and one padding byte when needed for even length. Function output parameters get
            // their index within their type's record here, which GetInstruction and
            // GenerateFunctionRecordStruct read later. On success it goes on to
            // GenerateFunctionRecordStruct.
            try
            {
                foreach (var program in SimuGeneralMethods.SimuPrograms)
                {
                    if (program.Type != ProgramType.SETUP)
                    {
                        if (SimuGeneralMethods.SimuVariables != null)
                        {
                            program.UVarRecordBytes = new List<byte>();
                            // Function-typed variables are left to the function record.
                            var variables = SimuGeneralMethods.SimuVariables.FindAll(s => s.Class == VarClass.Variable)
                                .GroupBy(type => type.Type).Where(t => t.Key != VarDataType.Function);
                            if (variables != null)
                            {
                                foreach (var varTypeGroup in variables)
                                {
                                    byte[] UVarRecordaddress = new byte[2]; byte[] crc32 = new byte[4]; byte[] UVarRecordNoOfFVAR = new byte[2];
                                    byte[] TotalUVarRecord = new byte[2]; byte[] combinedUVar = new byte[] { };
                                    List<byte> uvarList = new List<byte>();
                                    // Outputs of a type are numbered after that type's variables:
                                    // with 3 Int variables, two Int outputs get indices 3 and 4,
                                    // and the total becomes 5.
                                    ushort numOfVariables = (ushort)(varTypeGroup?.Count());
                                    int noOfFuncParams = program.FunctionOutParams.Count(f => f.Type == varTypeGroup?.Key);
                                    if (noOfFuncParams > 0)
                                    {
                                        foreach (var param in program.FunctionOutParams.FindAll(f => f.Type == varTypeGroup?.Key))
                                        {
                                            param.Value = numOfVariables.ToString();
                                            numOfVariables++;
                                        }
                                    }
                                    TotalUVarRecord = BitConverter.GetBytes((ushort)(varTypeGroup?.Count() + noOfFuncParams));
                                    // Only initialized variables are counted here and written
                                    // below; the others take slots in the total without data.
                                    UVarRecordNoOfFVAR = BitConverter.GetBytes((ushort)(varTypeGroup?.Count(x => x.IsInitialized)));
                                    var dataType = SimuGeneralMethods.SimuDatatypes?.FirstOrDefault(x => x.DataType == varTypeGroup?.Key);
                                    if (dataType != null)
                                    {
                                        UVarRecordaddress = BitConverter.GetBytes((ushort)(DefaultUvarAddress + dataType.Id));
                                        // Sizes are in bits; sizes below 8 count as 8 and the
                                        // result is divided by 8, so 16 gives 2 bytes per value
                                        // and 1 gives 1 byte.
                                        int size = dataType.Size >= 8 ? dataType.Size : 8;
                                        var numOfBytesPerVariable = size / 8;
                                        if (varTypeGroup.Count() != 0)
                                        {
                                            // Initialized values are written in LocalIndex order.
                                            foreach (var varitem in varTypeGroup.Where(x => x.IsInitialized).OrderBy(x => x.LocalIndex))
                                            {
                                                try
                                                {
                                                    if (varitem.Value != null)
                                                    {
                                                        byte[] bytevalue = null;
                                                        // Each value is converted to its type and laid out
                                                        // by BitConverter, low byte first on little-endian
                                                        // hosts; SInt is stored as its two's-complement
                                                        // byte, so -1 becomes 0xFF. Types without a case
                                                        // produce no bytes.
                                                        switch (varitem.Type)
                                                        {
                                                            case VarDataType.Boolean:
                                                                bytevalue = BitConverter.GetBytes(Convert.ToBoolean(varitem.Value));
                                                                break;
                                                            case VarDataType.Byte:
                                                            case VarDataType.USInt:
                                                                bytevalue = new byte[] { Convert.ToByte(varitem.Value) };
                                                                break;
                                                            case VarDataType.SInt:
                                                                bytevalue = new byte[] { unchecked((byte)(Convert.ToSByte(varitem.Value))) };
                                                                break;
                                                            case VarDataType.Int:
                                                                bytevalue = BitConverter.GetBytes(Convert.ToInt16(varitem.Value)); ;
                                                                break;
                                                            case VarDataType.DInt:
                                                                bytevalue = BitConverter.GetBytes(Convert.ToInt32(varitem.Value));
                                                                break;
                                                            case VarDataType.Word:
                                                            case VarDataType.UInt:
                                                                bytevalue = BitConverter.GetBytes(Convert.ToUInt16(varitem.Value));
                                                                break;
                                                            case VarDataType.DWord:
                                                            case VarDataType.UDInt:
                                                                bytevalue = BitConverter.GetBytes(Convert.ToUInt32(varitem.Value));
                                                                break;
                                                            case VarDataType.Time:
                                                                bytevalue = BitConverter.GetBytes(Convert.ToUInt32(varitem.Value));
                                                                break;
                                                            case VarDataType.Constant:
                                                                break;
                                                            case VarDataType.Function:
                                                                break;
                                                            case VarDataType.AssignmentConstant:
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                        // A value whose byte length differs from the type's
                                                        // size is reported with its type, value and both
                                                        // lengths.
                                                        if (numOfBytesPerVariable != bytevalue?.Count())
                                                        {
                                                            validationResult.Isvalid = false;
                                                            validationResult.ErrorMessages.Add(mResourceManager.GetString("ERROR_UVAR__RECORD_SIZE_MATCH") + varTypeGroup.Key + ": " + varitem.Value + ": " + numOfBytesPerVariable + ": " + bytevalue.Count());
                                                        }

                                                        uvarList = SimuGeneralMethods.CombineByteArrays(uvarList.ToArray(), bytevalue).ToList();
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    validationResult.Isvalid = false;
                                                    validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_UVAR_VAR"), ex?.Message));
                                                }
                                            }
                                            // The CRC covers the record without itself: address,
                                            // total, initialized count and values, padded to an
                                            // even length. Three one-byte values give 2 + 2 + 2 +
                                            // 3 = 9 bytes, so one padding byte is added.
                                            byte[] recordbyte = SimuGeneralMethods.CombineByteArrays(UVarRecordaddress, TotalUVarRecord, UVarRecordNoOfFVAR, uvarList.ToArray());
                                            byte[] paddingBytes = new byte[] { };

                                            if (recordbyte != null && recordbyte.Length % 2 != 0)
                                            {
                                                paddingBytes = new byte[] { paddingByte };
                                                recordbyte = SimuGeneralMethods.CombineByteArrays(recordbyte, paddingBytes);
                                            }

                                            crc32 = BitConverter.GetBytes(SeldelinCrc32.SeldelinComputeCrc(recordbyte, uint.MaxValue));

                                            List<byte> UVarRecordbyte = new List<byte>();
                                            // The stored order puts the 4-byte CRC after the
                                            // address, so the checked bytes and the written bytes
                                            // differ only by that field.
                                            UVarRecordbyte.AddRange(UVarRecordaddress); UVarRecordbyte.AddRange(crc32);
                                            UVarRecordbyte.AddRange(TotalUVarRecord); UVarRecordbyte.AddRange(UVarRecordNoOfFVAR);
                                            UVarRecordbyte.AddRange(uvarList); UVarRecordbyte.AddRange(paddingBytes);

                                            program.UVarRecordBytes.AddRange(UVarRecordbyte);
                                        }
                                    }
                                }
                            }

                            // Output types without a variable group get their own record: their
                            // parameters are numbered from 0 and the record holds no values.
                            var fnGroup = program.FunctionOutParams.GroupBy(type => type.Type);
                            if (fnGroup != null)
                            {
                                foreach (var varTypeGroup in fnGroup)
                                {
                                    // Group keys are compared by their text form.
                                    if (!variables.Any(t => t.Key.ToString().Equals(varTypeGroup.Key.ToString())))
                                    {
                                        int index = 0;
                                        foreach (var param in varTypeGroup)
                                        {
                                            param.Value = index.ToString();
                                            index++;
                                        }

                                        byte[] UVarRecordaddress = new byte[2]; byte[] crc32 = new byte[4]; byte[] UVarRecordNoOfFVAR = new byte[2];
                                        byte[] TotalUVarRecord = new byte[2]; byte[] combinedUVar = new byte[] { };
                                        List<byte> uvarList = new List<byte>();

                                        TotalUVarRecord = BitConverter.GetBytes((ushort)varTypeGroup?.Count());
                                        UVarRecordNoOfFVAR = BitConverter.GetBytes((ushort)0);
                                        var dataType = SimuGeneralMethods.SimuDatatypes?.FirstOrDefault(x => x.DataType == varTypeGroup?.Key);
                                        if (dataType != null)
                                        {
                                            UVarRecordaddress = BitConverter.GetBytes((ushort)(DefaultUvarAddress + dataType.Id));
                                        }
                                        combinedUVar = SimuGeneralMethods.CombineByteArrays(UVarRecordaddress, TotalUVarRecord, UVarRecordNoOfFVAR);
                                        byte[] paddingBytes = new byte[] { };

                                        if (combinedUVar != null && combinedUVar.Length % 2 != 0)
                                        {
                                            paddingBytes = new byte[] { paddingByte };
                                            combinedUVar = SimuGeneralMethods.CombineByteArrays(combinedUVar, paddingBytes);
                                        }

                                        crc32 = BitConverter.GetBytes(SeldelinCrc32.SeldelinComputeCrc(combinedUVar, uint.MaxValue));

                                        uvarList.AddRange(UVarRecordaddress); uvarList.AddRange(crc32);
                                        uvarList.AddRange(TotalUVarRecord); uvarList.AddRange(UVarRecordNoOfFVAR);
                                        uvarList.AddRange(paddingBytes);
                                        program.UVarRecordBytes.AddRange(uvarList);
                                    }
                                }
                            }

                        }
                    }
                }
                // The function record and everything after it are built only while no error is
                // recorded.
                if (validationResult.Isvalid)
                    GenerateFunctionRecordStruct();
            }
            catch (Exception ex)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_UVAR__RECORD"), ex?.Message));
            }
        }

        /// <summary>
        /// Generation of Function Record
        /// </summary>
        internal void GenerateFunctionRecordStruct()
        {
            // For each non-SETUP program with at least one Function-typed variable, builds a
            // single record at DefaultFvarAddress: address, CRC, count of function variables, then
            // for each variable its block's Id bytes followed by the index of each output
            // parameter as a ushort. It then calls GenerateInstructions whether or not a record
            // was made.
            try
            {
                foreach (var program in SimuGeneralMethods.SimuPrograms)
                {
                    if (program.Type != ProgramType.SETUP)
                    {
                        if (SimuGeneralMethods.SimuVariables != null)
                        {
                            bool hasFunctionVar = SimuGeneralMethods.SimuVariables.GroupBy(type => type.Type)
                                                            .Any(k => k.Key == VarDataType.Function);
                            if (hasFunctionVar)
                            {
                                program.FunctionRecordBytes = new List<byte>();

                                // The grouping runs over all variables, so Function-typed entries
                                // of any class are included.
                                var resultOpGroup = SimuGeneralMethods.SimuVariables.GroupBy(type => type.Type)
                                                            .First(f => f.Key == VarDataType.Function);

                                if (resultOpGroup != null)
                                {
                                    List<byte> lstFunctionRecordbyte;

                                    byte[] fVARRecordaddress = new byte[2]; byte[] crc32 = new byte[4];
                                    byte[] TotalFVARRecord = new byte[2]; byte[] fVARBlockAddress = new byte[2];
                                    byte[] output = new byte[2]; byte[] bytes = new byte[] { };
                                    lstFunctionRecordbyte = new List<byte>();

                                    // The count covers all Function-typed variables, so the record
                                    // holds that many block entries.
                                    TotalFVARRecord = BitConverter.GetBytes((ushort)resultOpGroup?.Count());
                                    var dataType = SimuGeneralMethods.SimuDatatypes?.FirstOrDefault(x => x.DataType == resultOpGroup.Key);
                                    // The record is written only when the Function type is in the
                                    // data type table; otherwise FunctionRecordBytes stays empty.
                                    if (dataType != null)
                                    {

                                        fVARRecordaddress = BitConverter.GetBytes(DefaultFvarAddress);

                                        foreach (var varitem in resultOpGroup)
                                        {
                                            // First throws when a function variable names no known
                                            // block; ERROR_FVAR__RECORD is recorded and
                                            // GenerateInstructions is not reached.
                                            var fun = SimuGeneralMethods.SimuFunctions.First(f => f.Name.Equals(varitem.FunctionBlock));
                                            fVARBlockAddress = BitConverter.GetBytes(fun.Id);
                                            bytes = SimuGeneralMethods.CombineByteArrays(bytes, fVARBlockAddress);
                                            foreach (var param in fun.OutputParam)
                                            { 
                                                // Reads the index text set by
                                                // GenerateUvarRecordsStruct, so Blk.Q at index 3
                                                // gives the bytes 03 00 on little-endian hosts; an
                                                // output with no stored value makes Parse throw.
                                                output = BitConverter.GetBytes(ushort.Parse(program.FunctionOutParams.First(f => f.Name.Equals(varitem.Source + "." + param.Name)).Value.ToString()));
                                                bytes = SimuGeneralMethods.CombineByteArrays(bytes, output);
                                            }

                                        }
                                        byte[] recordbyte = SimuGeneralMethods.CombineByteArrays(fVARRecordaddress, TotalFVARRecord, bytes);
                                        byte[] paddingBytes = new byte[] { };

                                        // As in the variable records, one padding byte makes the
                                        // length even and the CRC covers the padded record without
                                        // the CRC.
                                        if (recordbyte != null && recordbyte.Length % 2 != 0)
                                        {
                                            paddingBytes = new byte[] { paddingByte };
                                            recordbyte = SimuGeneralMethods.CombineByteArrays(recordbyte, paddingBytes);
                                        }

                                        crc32 = BitConverter.GetBytes(SeldelinCrc32.SeldelinComputeCrc(recordbyte, uint.MaxValue));


                                        lstFunctionRecordbyte.AddRange(fVARRecordaddress); lstFunctionRecordbyte.AddRange(crc32);
                                        lstFunctionRecordbyte.AddRange(TotalFVARRecord);
                                        lstFunctionRecordbyte.AddRange(bytes);
                                        lstFunctionRecordbyte.AddRange(paddingBytes);

                                        program.FunctionRecordBytes.AddRange(lstFunctionRecordbyte);

                                    }
                                }
                            }
                        }
                    }
                }
                // Runs after the variable and function records, because GetInstruction reads the
                // output parameter indices they assigned.
                GenerateInstructions();

            }
            catch (Exception ex)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_FVAR__RECORD"), ex?.Message));
            }
        }

        /// <summary>
        /// For each program with postfix statements, builds its instruction list, fills the counts
        /// of the conditional placeholders, checks the step limit and builds the records. SETUP
        /// programs are checked against MaxProgSetupSteps and NETWORK programs against
        /// MaxProgMainSteps; other types are not limited here, and the counts include the inserted
        /// placeholders.
        /// </summary>
        void GenerateInstructions()
        {
            foreach (var program in SimuGeneralMethods.SimuPrograms)
            {
                if (program.RPNExpressionList != null)
                {
                    // Placeholders are filled only after the whole list exists, since each count
                    // looks ahead to the end of its block.
                    List<Instructions> instructions = GetInstructions(program, program.RPNExpressionList);
                    program.Instructions = instructions;
                    ProcessConditionalBlocks(program.Instructions);

                }
                if (program.Instructions != null)
                {
                    if ((program.Type == ProgramType.SETUP && program.Instructions.Count > SimuGeneralMethods.PlatformParameters.MaxProgSetupSteps) ||
                        (program.Type == ProgramType.NETWORK && program.Instructions.Count > SimuGeneralMethods.PlatformParameters.MaxProgMainSteps))
                    {
                        var maxProgramStepCount = program.Type == ProgramType.SETUP ? SimuGeneralMethods.PlatformParameters.MaxProgSetupSteps :
                            SimuGeneralMethods.PlatformParameters.MaxProgMainSteps;
                        // An over-limit program is still built, with a warning in Warnings, when
                        // the GeneralMethods flag for oversize programs allows it; otherwise an
                        // error is recorded and this iteration builds no records.
                        if (GeneralMethods.IsSeldelinProgramSizeExceedAllow)
                        {
                            Warnings.Add(string.Format(mResourceManager.GetString("WARN_MAX_PROGRAM_STEPS"), program.Type, program.Instructions.Count, maxProgramStepCount));
                            GenerateProgramRecordStruct();
                            continue;
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("WARN_MAX_PROGRAM_STEPS"), program.Type, program.Instructions.Count, maxProgramStepCount));
                            continue;
                        }
                    }
                }
                // GenerateProgramRecordStruct covers all programs each time, so it runs once per
                // program and the last run sees every instruction list built so far.
                GenerateProgramRecordStruct();
            }
        }

        /// <summary>
        /// Fills each placeholder that stands before a conditional operator with the number of
        /// instructions in that block. A placeholder is a UInt-typed BitAssignment directly before
        /// a Boolean-typed operator whose id is All_Bits_TRUE or ALL_BITS_ARE_FALSE, and the count
        /// starts after that operator.
        /// </summary>
        private void ProcessConditionalBlocks(List<Instructions> instructions)
        {
            if (instructions == null || instructions.Count == 0)
            {
                return;
            }
            const int All_Bits_TRUE = 28;
            const int ALL_BITS_ARE_FALSE = 29;
            const int ARE_FALSE_IF_THEN_ELSE = 30;
            string boolType = SimuGeneralMethods.SimuDatatypes.FirstOrDefault(x => x.DataType == VarDataType.Boolean)?.Name;
            string intType = SimuGeneralMethods.SimuDatatypes.FirstOrDefault(x => x.DataType == VarDataType.UInt)?.Name;
            for (int index = 0; index < instructions.Count; index++)
            {
                Instructions instruction = instructions[index];
                int instructionTypeId = instruction.InstructionTypeID;
                string dataTypeName = SimuGeneralMethods.SimuDatatypes
                    .FirstOrDefault(x => x.Id == instruction.DataTypeID)?.Name ?? string.Empty;
                if (instructionTypeId == (int)InstructionType.Operator && dataTypeName.Equals(boolType))
                {
                    int opId = Convert.ToInt32(instruction.Value);
                    if (opId == All_Bits_TRUE || opId == ALL_BITS_ARE_FALSE)
                    {
                        int prevIndex = index - 1;
                        if (prevIndex >= 0)
                        {
                            var maybeConst = instructions[prevIndex];
                            string prevDataTypeName = SimuGeneralMethods.SimuDatatypes
                                .FirstOrDefault(x => x.Id == maybeConst.DataTypeID)?.Name ?? string.Empty;
                            if (maybeConst.InstructionTypeID == (int)InstructionType.BitAssignment && prevDataTypeName.Equals(intType))
                            {
                                int depth = 0;            // nested IF depth inside this true-block
                                int countToStore = 0;     // instructions to store until matching ELSE/END_IF
                                bool encounteredInstruction = false;

                                // Worked case: P0, TRUE, a, b, P1, FALSE, c, END, with P the
                                // placeholders, TRUE and FALSE the operators named above, and END
                                // the ARE_FALSE_IF_THEN_ELSE operator. From TRUE the scan counts
                                // a, b and P1, meets FALSE at depth 0, drops P1 and stores 2 in
                                // P0; from FALSE it counts c and stops at END, storing 1 in P1.
                                for (int j = index + 1; j < instructions.Count; j++)
                                {
                                    var inner = instructions[j];
                                    int innerTypeId = inner.InstructionTypeID;
                                    string innerDataTypeName = SimuGeneralMethods.SimuDatatypes
                                        .FirstOrDefault(x => x.Id == inner.DataTypeID)?.Name ?? string.Empty;

                                    if (innerTypeId == (int)InstructionType.Operator && innerDataTypeName.Equals(boolType))
                                    {
                                        int innerOpId = Convert.ToInt32(inner.Value);
                                        // A nested All_Bits_TRUE opens a level; its contents and
                                        // its closing are counted, and only a closer at depth 0
                                        // ends this block.
                                        if (innerOpId == All_Bits_TRUE)
                                        {
                                            depth++;         
                                            countToStore++;  
                                            encounteredInstruction = true;
                                            continue;
                                        }
                                        // Only a block opened by All_Bits_TRUE ends at an
                                        // ALL_BITS_ARE_FALSE at depth 0; a block opened by
                                        // ALL_BITS_ARE_FALSE counts one like any other
                                        // instruction.
                                        if (innerOpId == ALL_BITS_ARE_FALSE
                                            && depth == 0
                                            && opId == All_Bits_TRUE)
                                        {
                                            // The item just before must be that branch's own
                                            // placeholder, which was counted and is taken off
                                            // again; otherwise the scan stops without taking it
                                            // off.
                                            int endifIdx = j - 1;
                                            if (endifIdx <= index) break;

                                            var maybeConstBeforeEnd = instructions[endifIdx];
                                            string maybeDataTypeName = SimuGeneralMethods.SimuDatatypes
                                                .FirstOrDefault(x => x.Id == maybeConstBeforeEnd.DataTypeID)?.Name ?? string.Empty;
                                            if (maybeConstBeforeEnd.InstructionTypeID != (int)InstructionType.BitAssignment
                                                || !maybeDataTypeName.Equals(intType))
                                            {
                                                break;
                                            }
                                            countToStore--;
                                            break;
                                        }
                                        // ARE_FALSE_IF_THEN_ELSE at depth 0 ends the block without
                                        // being counted; deeper, it closes a nested level and is
                                        // counted.
                                        if (innerOpId == ARE_FALSE_IF_THEN_ELSE)
                                        {
                                            if (depth == 0) break;
                                            depth--;
                                            countToStore++;
                                            encounteredInstruction = true;
                                            continue;
                                        }
                                        countToStore++;
                                        encounteredInstruction = true;
                                        continue;
                                    }
                                    countToStore++;
                                    encounteredInstruction = true;
                                }

                                if (opId == All_Bits_TRUE && !encounteredInstruction)
                                {
                                    countToStore = 0;
                                }

                                // Finally, update the BitAssignment’s value
                                maybeConst.Value = countToStore;
                            }
                        }
                    }
                }
            }
        }

        private void WriteInstructionsForReview()
        {
            foreach (var program in SimuGeneralMethods.SimuPrograms)
            {
                if (program.Instructions != null)
                {
                    foreach (ArrayList list in program.RPNExpressionList) { }
                    foreach (var instructions in program.Instructions)
                    {
                        StringBuilder instType = new StringBuilder();
                        instType.Append((InstructionType)instructions.InstructionTypeID).ToString();
                        string dataType = SimuGeneralMethods.SimuDatatypes.FirstOrDefault(x => x.Id == instructions.DataTypeID)?.Name ?? string.Empty;
                        instType.Append(" [" + dataType + ", ");
                        OperatorModel op = instructions.Value as OperatorModel;
                        if (op == null)
                        {
                            instType.Append(instructions.Value?.ToString() + "]");
                        }
                        else
                        {
                            instType.Append(op.Name + "]");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generation Of Instruction Record
        /// </summary>
        /// <param name="program"></param>
        /// <param name="rPNExpressionList"></param>
        /// <returns></returns>
        private List<Instructions> GetInstructions(Program program, List<ArrayList> rPNExpressionList)
        {
            // Flattens a program's postfix statements into one instruction list with a row number
            // per statement. Before each IF, ELSIF or ELSE operator, a UInt placeholder with value
            // 0 is inserted for ProcessConditionalBlocks to fill, and a statement containing ELSIF
            // is also prefixed by a placeholder and the operator with id 29.
            List<Instructions> instructions = new List<Instructions>();
            int nrowindex = 0;
            var listRPNExpressionList = new List<ArrayList>(rPNExpressionList);
            int endIfCounter = 0;
            foreach (var item in rPNExpressionList)
            {
                object prevObj = null;
                bool isElsIfParsed = false;
                foreach (var tokenobject in item)
                {
                    var list = item.ToArray().ToList();
                    // Runs at the statement's first token only; isElsIfParsed limits the prefix to
                    // once per statement, so it comes before the statement's first instruction.
                    if (!isElsIfParsed && item.ToArray().ToList().Any(x => x is IOperator && ((Operator)x).Value.Equals("ELSIF")))
                    {
                        isElsIfParsed = true;
                        var opid = item.ToArray().ToList().First(x => x is IOperator && ((Operator)x).Value.Equals("ELSIF"));
                        Instructions StartOfIfThen = GetInstruction(VarDataType.UInt, InstructionType.BitAssignment, 0);
                        if (StartOfIfThen != null)
                        {
                            StartOfIfThen.rowNumber = nrowindex;
                            instructions.Add(StartOfIfThen);
                        }
                        Instructions IfThenOperator = new Instructions();
                        // The prefix operator is the one with id 29, the value
                        // ProcessConditionalBlocks calls ALL_BITS_ARE_FALSE, typed with the first
                        // data type in the table.
                        var @operator = SimuGeneralMethods.SimuOperators.FirstOrDefault(x => x.OpeartorId == 29);
                        var dataType = SimuGeneralMethods.SimuDatatypes.First();
                        IfThenOperator.InstructionTypeID = (int)InstructionType.Operator;
                        IfThenOperator.DataTypeID = dataType?.Id ?? DEFAULT_ID;
                        IfThenOperator.Value = @operator?.OpeartorId ?? DEFAULT_ID;
                        IfThenOperator.XFType = SimuGeneralMethods.SetXfType(dataType, IfThenOperator.InstructionTypeID, IfThenOperator.Value);
                        IfThenOperator.rowNumber = nrowindex;
                        instructions.Add(IfThenOperator);
                    }

                    if (listRPNExpressionList.Contains(item))
                    {
                        listRPNExpressionList.Remove(item);
                    }


                    Instructions IfThenElseOperator = null;
                    if (tokenobject != null && tokenobject is IOperator)
                    {
                        // Conditional keywords get a placeholder just before their own operator
                        // instruction.
                        if (((Operator)tokenobject).Value.Equals("IF") ||
                            ((Operator)tokenobject).Value.Equals("ELSIF") ||
                            ((Operator)tokenobject).Value.Equals("ELSE"))
                        {
                            IfThenElseOperator = GetInstruction(VarDataType.UInt, InstructionType.BitAssignment, 0);
                        }
                    }
                    if (IfThenElseOperator != null)
                    {
                        IfThenElseOperator.rowNumber = nrowindex;
                        instructions.Add(IfThenElseOperator);
                    }

                    // isSvar is true for a := directly after an Argument-category operand, which
                    // makes GetInstruction use the next operator id.
                    Instructions instruct = GetInstruction(tokenobject, program.FunctionOutParams, prevObj != null && tokenobject is IOperator && ((Operator)tokenobject).Value.Equals(":=") && prevObj is IOperand && ((Operand)prevObj).Category == OperandCategory.Argument);
                    if (instruct != null)
                    {
                        instruct.rowNumber = nrowindex;
                        // The first END_IF stores its row in endIfCounter. Each later END_IF takes
                        // that row, publishes it in SimuGeneralMethods.EndIfCounter and lowers
                        // nrowindex, so with the first at row 3 and another at row 5, the second
                        // gets row 3 and the next statement gets row 5 instead of 6.
                        if (tokenobject is IOperator && ((Operator)tokenobject).Value.Equals("END_IF"))
                        {
                            if (endIfCounter == 0)
                            {
                                endIfCounter = nrowindex;
                            }
                            else
                            {
                                instruct.rowNumber = endIfCounter;
                                SimuGeneralMethods.EndIfCounter = endIfCounter;
                                nrowindex = nrowindex - 1;
                            }
                        }
                        instructions.Add(instruct);
                    }
                    prevObj = tokenobject;

                }
                // Row numbers count statements, not instructions; all instructions of one
                // statement share a row.
                nrowindex++;
            }
            return instructions;
        }

        /// <summary>
        /// Builds an instruction from a type, a kind and a value rather than from a token; the
        /// conditional placeholders use UInt, BitAssignment and 0, and SetXfType picks the format.
        /// </summary>
        private Instructions GetInstruction(VarDataType dataType, InstructionType instructionType, object value)
        {
            var dataTypeModel = SimuGeneralMethods.SimuDatatypes.FirstOrDefault(x => x.DataType == dataType);
            var instruction = new Instructions();
            instruction.DataTypeID = dataTypeModel?.Id ?? DEFAULT_ID;
            instruction.InstructionTypeID = (int)instructionType;
            instruction.Value = value;
            instruction.XFType = SimuGeneralMethods.SetXfType(dataTypeModel, instruction.InstructionTypeID, instruction.Value);
            return instruction;
        }

        /// <summary>
        /// Builds each non-SETUP program's file description record: address, version, total size,
        /// CRC, name, revision and description, padded to an even length. Size and CRC cover the
        /// whole image in the ten-part order CreateHexFile writes, so this must run after every
        /// other record is final. The version text must be major.minor, so 0.1 gives the bytes 0
        /// and 1.
        /// </summary>
        internal void GenerateFileDescriptionRecordStruct(string _seldelinVersion = "0.1")
        {
            List<byte> lstFileDescriptionRecordbyte;
            byte[] ProgramRecordaddress = new byte[2]; byte[] seldelinVersion = new byte[2]; byte[] ProgramSize = new byte[4];
            byte[] ProgramCRCvalue = new byte[4]; byte[] programName = new byte[32]; byte[] progRevNumber = new byte[] { };
            byte[] description = new byte[] { };
            foreach (var program in SimuGeneralMethods.SimuPrograms)
            {
                if (program.Type != ProgramType.SETUP)
                {
                    lstFileDescriptionRecordbyte = new List<byte>();
                    try
                    {
                        // The last program in the list uses the base address; every other program
                        // adds its Id.
                        ProgramRecordaddress = SimuGeneralMethods.SimuPrograms.IndexOf(program) == SimuGeneralMethods.SimuPrograms.Count - 1 ? BitConverter.GetBytes(DefaultFileDesAddress) : BitConverter.GetBytes((ushort)(DefaultFileDesAddress + program.Id));
                        string[] version = _seldelinVersion.Split('.');
                        // A version without exactly one dot, such as 1.2.3, ends the method for
                        // all remaining programs; a part outside 0 to 255 makes byte.Parse throw,
                        // and that is recorded below.
                        if (version.Length != 2)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(mResourceManager.GetString("INVALID_SELDELIN_VERSION"));
                            return;
                        }
                        seldelinVersion = new byte[] { byte.Parse(version[0]), byte.Parse(version[1]) };
                        // A non-empty program Name selects the project name from
                        // ProjectHeaderData, encoded with Encoding.Default and followed by a zero
                        // byte; an empty Name gives a single padding byte.
                        if (string.IsNullOrEmpty(program.Name))
                        {
                            programName = new byte[] { paddingByte };
                        }
                        else
                        {
                            List<byte> encoded = new List<byte>();
                            encoded = System.Text.Encoding.Default.GetBytes(SimuGeneralMethods.ProjectHeaderData.ProjectName).ToList();
                            encoded.Add(Convert.ToByte(0x00));
                            programName = encoded.ToArray();
                        }
                        // The limits for name, revision and description are 32, 16 and 256 bytes,
                        // terminator included; an over-long field is reported but still written.
                        if (programName.Length > 32)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(mResourceManager.GetString("INVALID_PROGRAM_NAME"));
                        }
                        progRevNumber = string.IsNullOrEmpty(program.RevisisonNo) ?
                            new byte[] { paddingByte } : System.Text.Encoding.Default.GetBytes(program.RevisisonNo);
                        if (progRevNumber.Length > 16)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(mResourceManager.GetString("INVALID_PROGRAM_REVNUMBER"));
                        }
                        description = string.IsNullOrEmpty(program.Description)
                            ? new byte[] { paddingByte } : System.Text.Encoding.Default.GetBytes(program.Description);
                        if (description.Length > 256)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(mResourceManager.GetString("INVALID_PROGRAM_DES"));
                        }
                        bool isPaddingRequired = false;
                        // Counts the record as written, CRC field included: 2 + 2 + 4 + 4 + a
                        // 4-byte name + a 1-byte revision + a 1-byte description = 18, which is
                        // even, so no padding.
                        int fileRecordSize = ProgramRecordaddress.Length + seldelinVersion.Length + ProgramSize.Length + ProgramCRCvalue.Length + programName.Length + progRevNumber.Length + description.Length;
                        if (fileRecordSize % 2 != 0)
                        {
                            isPaddingRequired = true;
                            fileRecordSize += 1;
                        }
                        int sizeOfSetupRecord = 0;
                        // The SETUP program that shares this program's Id contributes its program
                        // record to the image.
                        var setupProg = SimuGeneralMethods.SimuPrograms.FirstOrDefault(x => x.Id == program.Id && x.Type == ProgramType.SETUP);
                        if (setupProg != null)
                        {
                            sizeOfSetupRecord = setupProg.FileRecordBytes?.Count ?? 0;
                        }
                        // Total size of the image: this record plus each part that recordbytes
                        // lists below, using the first entry of each feature list.
                        int recordSize = fileRecordSize + (program.UVarRecordBytes?.Count ?? 0)
                            + (SimuGeneralMethods.FieldBus.J1939Features?.FirstOrDefault()?.RecordBytes?.Count() ?? 0)
                            + (SimuGeneralMethods.FieldBus.CANOpenFeatures?.FirstOrDefault()?.RecordBytes?.Count() ?? 0)
                            + (SimuGeneralMethods.RFTelegram.RFTeleMappingFeatures?.FirstOrDefault()?.RecordBytes?.Count() ?? 0)
                            + (SimuGeneralMethods.FieldBus.ProfinetConfigFeatures?.FirstOrDefault()?.RecordBytes?.Count() ?? 0)
                            + (SimuGeneralMethods.FieldBus.EthernetIPConfigFeatures?.FirstOrDefault()?.RecordBytes?.Count() ?? 0)
                            + (program.FunctionRecordBytes?.Count ?? 0)
                            + sizeOfSetupRecord
                            + (program.FileRecordBytes?.Count ?? 0);
                        ProgramSize = BitConverter.GetBytes((uint)recordSize);
                        // The description bytes used for the checksum leave out only the CRC
                        // field, so the stored CRC covers every other byte of the image in written
                        // order.
                        byte[] fileDesRecordcombined = SimuGeneralMethods.CombineByteArrays(ProgramRecordaddress, seldelinVersion, ProgramSize, programName, progRevNumber, description);
                        byte[] paddingBytes = new byte[] { };
                        if (isPaddingRequired)
                        {
                            paddingBytes = new byte[] { paddingByte };
                            fileDesRecordcombined = SimuGeneralMethods.CombineByteArrays(fileDesRecordcombined, paddingBytes);
                        }
                        byte[][] recordbytes = new byte[10][];
                        recordbytes[0] = fileDesRecordcombined ?? new byte[0];
                        recordbytes[1] = program.UVarRecordBytes?.ToArray() ?? new byte[0];
                        recordbytes[2] = SimuGeneralMethods.FieldBus.J1939Features?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                        recordbytes[3] = SimuGeneralMethods.FieldBus.CANOpenFeatures?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                        recordbytes[4] = SimuGeneralMethods.RFTelegram.RFTeleMappingFeatures?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                        recordbytes[5] = SimuGeneralMethods.FieldBus.ProfinetConfigFeatures?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                        recordbytes[6] = SimuGeneralMethods.FieldBus.EthernetIPConfigFeatures?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                        recordbytes[7] = program.FunctionRecordBytes?.ToArray() ?? new byte[0];
                        recordbytes[8] = setupProg?.FileRecordBytes?.ToArray() ?? new byte[0];
                        recordbytes[9] = program.FileRecordBytes?.ToArray() ?? new byte[0];
                        ProgramCRCvalue = BitConverter.GetBytes(SeldelinCrc32.SeldelinComputeCrc(SimuGeneralMethods.CombineByteArrays(recordbytes), uint.MaxValue));
                        // The hex text of the CRC is stored in the project header; with several
                        // programs the last one's value remains.
                        SimuGeneralMethods.ProjectHeaderData.CRC = GeneralMethods.ByteArrayToHexString(ProgramCRCvalue);
                        // The written order places the CRC between the size and the name.
                        lstFileDescriptionRecordbyte.AddRange(ProgramRecordaddress); lstFileDescriptionRecordbyte.AddRange(seldelinVersion);
                        lstFileDescriptionRecordbyte.AddRange(ProgramSize); lstFileDescriptionRecordbyte.AddRange(ProgramCRCvalue);
                        lstFileDescriptionRecordbyte.AddRange(programName);
                        lstFileDescriptionRecordbyte.AddRange(progRevNumber); lstFileDescriptionRecordbyte.AddRange(description);
                        if (isPaddingRequired)
                            lstFileDescriptionRecordbyte.Add(paddingByte);

                        program.FileDescriptionRecordBytes = lstFileDescriptionRecordbyte;
                    }
                    catch (Exception ex)
                    {
                        validationResult.Isvalid = false;
                        validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_FILEDES_RECORD"), ex?.Message));
                    }
                }
            }
        }
        /// <summary>
        /// Joins every record of each program that is not SETUP, in a fixed order, builds the
        /// project in the simulator, and writes the Intel HEX file when a name is given. SimuHex
        /// holds the images of all programs, one after another.
        /// </summary>
        internal void CreateHexFile(string fileName)
        {
            // Earlier errors are cleared once, so the result reflects the simulator build of
            // every image.
            validationResult.Isvalid = true;
            validationResult.ErrorMessages.Clear();
            SimuGeneralMethods.SimuHex = string.Empty;
            // Each image is made of the same ten parts, in the same order, as the size and CRC
            // inside its description record, so both match the bytes given to BuildProject.
            foreach (var program in SimuGeneralMethods.SimuPrograms)
            {
                if (program.Type != ProgramType.SETUP)
                {
                    var setupProg = SimuGeneralMethods.SimuPrograms.FirstOrDefault(x => x.Id == program.Id && x.Type == ProgramType.SETUP);
                    byte[][] recordbytes = new byte[10][];
                    recordbytes[0] = program.FileDescriptionRecordBytes?.ToArray() ?? new byte[0];
                    recordbytes[1] = program.UVarRecordBytes?.ToArray() ?? new byte[0];
                    recordbytes[2] = SimuGeneralMethods.FieldBus.J1939Features?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                    recordbytes[3] = SimuGeneralMethods.FieldBus.CANOpenFeatures?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                    recordbytes[4] = SimuGeneralMethods.RFTelegram.RFTeleMappingFeatures?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                    recordbytes[5] = SimuGeneralMethods.FieldBus.ProfinetConfigFeatures?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                    recordbytes[6] = SimuGeneralMethods.FieldBus.EthernetIPConfigFeatures?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                    recordbytes[7] = program.FunctionRecordBytes?.ToArray() ?? new byte[0];
                    recordbytes[8] = setupProg?.FileRecordBytes?.ToArray() ?? new byte[0];
                    recordbytes[9] = program.FileRecordBytes?.ToArray() ?? new byte[0];

                    var combinedbytes = SimuGeneralMethods.CombineByteArrays(recordbytes);
                    Simulate.BuildProject(combinedbytes, ref validationResult);
                    SimuGeneralMethods.SimuHex += GeneralMethods.ByteArrayToHexString(combinedbytes);
                }
            }
            // Without a file name only SimuHex and the build messages are produced.
            if (!string.IsNullOrEmpty(fileName))
                SimuGeneralMethods.CreateIntelHexFile(SimuGeneralMethods.SimuHex, fileName);
        }

        /// <summary>
        /// Method to Simulate the programs
        /// </summary>
        /// <returns></returns>
        internal async Task GetOutput(Action<ValidationResult> callback, bool isFromDebugger = false, bool isFirstCycle = false,
            bool isSingleStep = false, ushort setupCnt = 0, ushort mainCount = 0, ushort pNxtStepId = 0, bool isSetupOnly = false,
            bool isFromContinue = false, bool singleClicked = false)
        {
            // Simulates each non-SETUP program from its stored records, joined as in
            // CreateHexFile, and merges each run's outcome into validationResult and into the
            // program's own IsValid and ErrorMessage. Debugger calls run one cycle through
            // GetOutputForSingleCycle with step counts; other calls run GetSimulatedOutput.
            foreach (var program in SimuGeneralMethods.SimuPrograms)
            {
                if (program.Type == ProgramType.SETUP) continue;

                var setupProg = SimuGeneralMethods.SimuPrograms.FirstOrDefault(x => x.Id == program.Id && x.Type == ProgramType.SETUP);
                byte[][] recordbytes = new byte[10][];
                recordbytes[0] = program.FileDescriptionRecordBytes?.ToArray() ?? new byte[0];
                recordbytes[1] = program.UVarRecordBytes?.ToArray() ?? new byte[0];
                recordbytes[2] = SimuGeneralMethods.FieldBus.J1939Features?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                recordbytes[3] = SimuGeneralMethods.FieldBus.CANOpenFeatures?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                recordbytes[4] = SimuGeneralMethods.RFTelegram.RFTeleMappingFeatures?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                recordbytes[5] = SimuGeneralMethods.FieldBus.ProfinetConfigFeatures?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                recordbytes[6] = SimuGeneralMethods.FieldBus.EthernetIPConfigFeatures?.FirstOrDefault()?.RecordBytes?.ToArray() ?? new byte[0];
                recordbytes[7] = program.FunctionRecordBytes?.ToArray() ?? new byte[0];
                recordbytes[8] = setupProg?.FileRecordBytes?.ToArray() ?? new byte[0];
                recordbytes[9] = program.FileRecordBytes?.ToArray() ?? new byte[0];
                var result = SimuGeneralMethods.CombineByteArrays(recordbytes);
                // An image larger than MaxFdrSize is rejected before simulation; the message goes
                // to both the error and log lists, and the program is marked invalid.
                if (result.Length > SimuGeneralMethods.PlatformParameters.MaxFdrSize)
                {
                    validationResult.Isvalid = false;
                    validationResult.ErrorMessages.AddRange(new List<string> { mResourceManager.GetString("ERROR_FDR_SIZE_INVALID") });
                    validationResult.SimulateLogMessage.AddRange(new List<string> { mResourceManager.GetString("ERROR_FDR_SIZE_INVALID") });
                    program.IsValid = false;
                    program.ErrorMessage = new List<string> { mResourceManager.GetString("ERROR_FDR_SIZE_INVALID") };
                    continue;
                }
                ushort setupCount = 0;
                ushort programCount = 0;

                // Step counts are the full instruction counts unless single-stepping with a
                // non-zero count given; single-stepping with mainCount 4 passes 4 as the main
                // count.
                if (setupProg?.Instructions != null)
                    setupCount = !isSingleStep || setupCnt == 0 ? (ushort)setupProg.Instructions.Count() : setupCnt;
                if (program?.Instructions != null)
                    programCount = !isSingleStep || mainCount == 0 ? (ushort)program.Instructions.Count() : mainCount;

                ValidationResult validation;
                if (!isFromDebugger)
                {
                    // The run loops until SimulationState is null, so it runs on the thread pool in
                    // both modes; the UI thread stays free to show logs and to stop it.
                    validation = await Task.Run(() => Simulate.GetSimulatedOutput(result, program.FunctionOutParams, callback));
                }
                else
                {
                    // With the log window shown, the single cycle runs on the calling thread;
                    // otherwise it runs on the thread pool and is awaited.
                    if (SimuGeneralMethods.SimuSettings.ShowSimulateLogWindow)
                        validation = Simulate.GetOutputForSingleCycle(result, setupCount, programCount, program.FunctionOutParams, callback, isFirstCycle,
                            pNxtStepId, isSetupOnly, isSingleStep, singleClicked);
                    else
                        validation = await Task.Run(() => Simulate.GetOutputForSingleCycle(result, setupCount, programCount, program.FunctionOutParams, callback, isFirstCycle,
                            pNxtStepId, isSetupOnly, isSingleStep, singleClicked));
                }
                // Results accumulate: one failed program keeps the session invalid, while each
                // program's own status reflects only its own run.
                validationResult.Isvalid = validation.Isvalid && validationResult.Isvalid;
                validationResult.ErrorMessages.AddRange(validation.ErrorMessages);
                validationResult.SimulateLogMessage.AddRange(validation.SimulateLogMessage);
                program.IsValid = validation.Isvalid;
                program.ErrorMessage = validation.ErrorMessages;
            }

        }
        #endregion
        #region Private Methods
        private static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
        #endregion
    }
}
