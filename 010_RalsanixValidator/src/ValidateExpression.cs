/*
 * Checks a program's text line by line and, when every check passes, stores one RPN list per
 * statement on the program. IsValid first enforces the IF/ELSIF/ELSE/END_IF layout and the ';'
 * line ending, keeping counters and a stack of open IF lines across the whole text. It then splits
 * each line at ';', tokenizes each statement and swaps variable tags for their source names.
 * ValidateToken checks every token against the operator names, variable sources and extra symbols
 * taken from SimuGeneralMethods. Each statement gets its own Parser for RPN conversion and
 * evaluation, every error is prefixed through AppendLineNumberInError, and EndElseIfBlocks runs
 * last to repeat END_IF entries for chains with ELSIF.
 */
using Ralsanix.Common;
using Ralsanix.Common.SimuResource;
using Ralsanix.Interfaces;
using Ralsanix.Validator.Operators;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Ralsanix.Validator
{
    public class ValidateExpression
    {
        private const char Semicolon = ';';
        /// <summary>
        /// Resolves message texts by key; every error string in this class is looked up here.
        /// </summary>
        private readonly ResourceManager mResourceManager;

        /// <summary>
        /// Operator names copied into an array at construction, so later changes to SimuOperators
        /// do not reach it, while IsValid reads SimuOperators itself.
        /// </summary>
        private readonly string[] operators;

        /// <summary>
        /// Source names of variables, also copied at construction; tokens are matched against these
        /// after tags are replaced.
        /// </summary>
        private readonly string[] operands;

        /// <summary>
        /// Tokens accepted in addition to operator names and operand sources.
        /// </summary>
        private readonly string[] supportedSymbolicCharacters;

        public ValidateExpression()
        {
            mResourceManager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource",
                Assembly.GetExecutingAssembly());
            // If SimuOperators or SimuVariables is null here, the array stays null, and the
            // Contains lookups in ValidateToken throw, which its catch reports as an invalid token
            // list.
            operators = SimuGeneralMethods.SimuOperators?.Select(x => x.Name).ToArray();
            operands = SimuGeneralMethods.SimuVariables?.Select(x => x.Source).ToArray();
            supportedSymbolicCharacters = new string[] { Semicolon.ToString(), "(", ")", "TRUE", "FALSE", "THEN" };
        }

        /// <summary>
        /// Sets Isvalid false whenever any check fails and replaces file.RPNExpressionList only
        /// when the whole program is valid; ResultMessage gathers the evaluation output of each
        /// evaluated statement.
        /// </summary>
        public ValidationResult IsValid(ref Program file)
        {
            ValidationResult objvalresult = new ValidationResult
            {
                Isvalid = true,
                ErrorMessages = new List<string>(),
                ResultMessage = new List<string>(),
                SimulateLogMessage = new List<string>()
            };


            List<ArrayList> rpnExpList = new List<ArrayList>();

            string analyzedProgram = string.Empty;

            try
            {
                // Text of the whole rich-text document, read from its content start to its end.
                analyzedProgram = new System.Windows.Documents.TextRange(file.Document.ContentStart,
                    file.Document.ContentEnd).Text;

                //Validation for program with 1 line and without symbol ‘; ‘.
                List<string> fileString = analyzedProgram
                    ?.Split(new[] { '\r', '\n', Semicolon }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => !string.IsNullOrEmpty(x.Trim())).ToList();
                // fileString is only tested for null, which follows from a null text; this early
                // result has just one error and leaves ResultMessage and SimulateLogMessage unset.
                if(fileString == null)
                {
                    return new ValidationResult { Isvalid = false, ErrorMessages = new List<string> { mResourceManager.GetString("ERROR_INVALID_EXPRESSION") } }; ;
               }

                // Empty entries are kept so lineNumber also counts blank lines and matches each
                // line's position in the text.
                string[] fileLineByLine = analyzedProgram?.Split(new[] { Environment.NewLine }, System.StringSplitOptions.None);

                // Line numbers of open IF statements; END_IF pops one, and any left at the end are
                // reported at their own lines.
                Stack<int> ifCounter = new Stack<int>();

                int lineNumber = 0;
                // Program-wide counts of recognized IF, END_IF, ELSE and ELSIF lines, used for the
                // nesting depth and the final balance check.
                int ifAggregate = 0;
                int endIfAggregate = 0;
                int elseAggregate = 0;
                int elseIfAggregate = 0;



                foreach (string strEachLine in fileLineByLine)
                {
                    //capture line number -ignore blank lines 
                    lineNumber++;
                    string szExprmain = strEachLine;
                    //Split Main program per line 
                    if (!string.IsNullOrEmpty(szExprmain.Trim()))
                    {
                       //validate if else statement and capture resultMessage
                       //skip current Expression and Parse IF + Expression
                        //Expression must not be empty
                        if (szExprmain.Contains("//"))
                        {
                            // Only text before the first // is validated; a line holding nothing
                            // but a comment is skipped, though it still counts toward lineNumber.
                            string[] commentRemovedExpr = szExprmain.Split(new[] { "//" }, StringSplitOptions.None);
                            //If line contains empty expression then skip that line.
                           if (string.IsNullOrEmpty(commentRemovedExpr[0].Trim()))
                            {
                                continue;
                            }
                            else
                            {
                                szExprmain = commentRemovedExpr[0];
                            }
                        }

                        // Cleared for recognized conditional lines, which turns off the ';' check
                        // below and turns on the counter updates; such lines are still tokenized
                        // and parsed like any statement.
                        bool isvalidate = true;

                        OperatorModel operatorFunction = null;
                        // Function-type operators are matched by prefix against the line with
                        // spaces and tabs removed, taking the first match in list order. A prefix
                        // match alone decides nothing: if the IF operator is named IF, the line
                        // IFX := 1; matches by prefix but fails the name checks below, so it is
                        // still handled as an ordinary statement.
                        List<OperatorModel> IfStatementoperators = SimuGeneralMethods.SimuOperators.FindAll(v => v.OperatorType == OperatorType.FUNCTION);

                        if (IfStatementoperators.Any(s =>
                            RemoveSpace(szExprmain).StartsWith(s.Name, StringComparison.OrdinalIgnoreCase)))
                        {
                            operatorFunction = IfStatementoperators.First(s =>
                                RemoveSpace(szExprmain).StartsWith(s.Name, StringComparison.OrdinalIgnoreCase));

                            if (operatorFunction.Id == Constants.CONDITIONAL_IF_OPT || operatorFunction.Id == Constants.CONDITIONAL_ELSEIF_OPT)
                            {
                                // Only a true IF opener records its line for END_IF matching: the
                                // name followed by '(' or standing as the first space-separated
                                // word.
                                if (operatorFunction.Id == Constants.CONDITIONAL_IF_OPT &&
                                    (RemoveSpace(szExprmain).StartsWith(operatorFunction.Name + "(", StringComparison.OrdinalIgnoreCase) ||
                                     szExprmain.Trim().Split(' ')[0].Equals(operatorFunction.Name, StringComparison.OrdinalIgnoreCase)))
                                {
                                    ifCounter.Push(lineNumber);
                                }

                                if (RemoveSpace(szExprmain).StartsWith(operatorFunction.Name + "(", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Compact form such as IF(A=1)THEN; the two checks are
                                    // separate, so IF(A=1) with no THEN reports both the THEN and
                                    // the braces error.
                                    if (!RemoveSpace(szExprmain).EndsWith("THEN", StringComparison.OrdinalIgnoreCase))
                                    {
                                        //if IF | ELSIF (@Condition==0) 
                                        //THEN.
                                        //THEN
                                        objvalresult.Isvalid = false;
                                        objvalresult.ErrorMessages.AddRange(
                                            AppendLineNumberInError(
                                                new List<string>() { mResourceManager.GetString("ERROR_THEN_MISSING") },
                                                lineNumber));
                                    }
                                    if (!RemoveSpace(szExprmain).EndsWith(")THEN", StringComparison.OrdinalIgnoreCase))
                                    {
                                        objvalresult.Isvalid = false;
                                        objvalresult.ErrorMessages.AddRange(
                                            AppendLineNumberInError(
                                                new List<string>()
                                                    { mResourceManager.GetString("ERROR_BRACES_MISSING") }, lineNumber));
                                    }
                                   

                                    isvalidate = false;
                                }
                                else
                                {
                                    // Spaced form, split on single spaces: IF (A=1) THEN gives IF,
                                    // (A=1), THEN and passes, while IF A=1 THEN fails the
                                    // second-word '(' test and reports missing braces.
                                    string[] splitIfExp = szExprmain.Trim().Split(' ');
                                    if (splitIfExp.Length >= 2)
                                    {
                                        if (splitIfExp[0].Equals(operatorFunction.Name,
                                            StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (!splitIfExp[splitIfExp.Length - 1]
                                                .EndsWith("THEN", StringComparison.OrdinalIgnoreCase))
                                            {
                                                objvalresult.Isvalid = false;
                                                objvalresult.ErrorMessages.AddRange(
                                                    AppendLineNumberInError(
                                                        new List<string>()
                                                            { mResourceManager.GetString("ERROR_THEN_MISSING") },
                                                        lineNumber));
                                            }
                                            if (!(splitIfExp[1].StartsWith("(") && (RemoveSpace(szExprmain)
                                                .EndsWith(")THEN", StringComparison.OrdinalIgnoreCase)
                                                || splitIfExp[splitIfExp.Length - 2].EndsWith(")"))))
                                            {
                                                objvalresult.Isvalid = false;
                                                objvalresult.ErrorMessages.AddRange(
                                                    AppendLineNumberInError(
                                                        new List<string>()
                                                            { mResourceManager.GetString("ERROR_BRACES_MISSING") },
                                                        lineNumber));
                                            }
                                            isvalidate = false;
                                        }
                                    }
                                    else if (splitIfExp.Length > 0 && splitIfExp[0].Equals(operatorFunction.Name,
                                        StringComparison.OrdinalIgnoreCase))
                                    {

                                        //If && OR as
                                        //        ( @Condition) THEN
                                        objvalresult.Isvalid = false;
                                        objvalresult.ErrorMessages.AddRange(
                                            AppendLineNumberInError(
                                                new List<string>() { mResourceManager.GetString("ERROR_BRACES_MISSING") },
                                                lineNumber));
                                        objvalresult.ErrorMessages.AddRange(
                                            AppendLineNumberInError(
                                                new List<string>() { mResourceManager.GetString("ERROR_THEN_MISSING") },
                                                lineNumber));
                                        isvalidate = false;
                                    }
                                }

                                // Counters move only for lines recognized above as IF or ELSIF
                                // openers.
                                if (!isvalidate)
                                {
                                    if (operatorFunction.Id == Constants.CONDITIONAL_IF_OPT)
                                    {
                                        ifAggregate = ifAggregate + 1;
                                       
                                    }
                                    if (operatorFunction.Id == Constants.CONDITIONAL_ELSEIF_OPT)
                                    {
                                        elseIfAggregate = elseIfAggregate + 1;
                                        
                                    }
                                    // Equal IF and END_IF counts mean no IF is open, so an ELSIF
                                    // here has nothing to continue.
                                    if (operatorFunction.Id == Constants.CONDITIONAL_ELSEIF_OPT && ifAggregate == endIfAggregate)
                                    {
                                        objvalresult.Isvalid = false;
                                        objvalresult.ErrorMessages.AddRange(AppendLineNumberInError(new List<string>()
                                        {
                                            string.Format(mResourceManager.GetString("ERROR_ELSIF_INVALID"),
                                                operatorFunction.Name)
                                        }, lineNumber));                                        
                                    }
                                    // Open depth is IFs minus END_IFs so far; with a limit of 2, a
                                    // third nested IF gives depth 3 and is reported.
                                    if (ifAggregate - endIfAggregate > SimuGeneralMethods.PlatformParameters.MaxNestedIfLevels)
                                    {
                                        objvalresult.Isvalid = false;
                                        objvalresult.ErrorMessages.AddRange(AppendLineNumberInError(new List<string>()
                                        {
                                            mResourceManager.GetString("ERROR_MAXIMUM_NESTED_REACHED")
                                        }, lineNumber));        
                                    }
                                }
                            }
                            else if (operatorFunction.Id == Constants.CONDITIONAL_ELSE_OPT || operatorFunction.Id == Constants.CONDITIONAL_ENDIF_OPT)
                            {
                                //Else , End_if 
                                if (RemoveSpace(szExprmain).Split(' ')[0].Equals(operatorFunction.Name,
                                    StringComparison.OrdinalIgnoreCase) || RemoveSpace(szExprmain).Split(';')[0].Equals(operatorFunction.Name,
                                    StringComparison.OrdinalIgnoreCase))
                                {
                                    // Reached when the space-stripped line is exactly the name, or
                                    // its text before the first ';' is, so END_IF; and END_IF ;
                                    // both match while END_IF X does not.
                                    if (operatorFunction.Id == Constants.CONDITIONAL_ELSE_OPT)
                                    {
                                        elseAggregate = elseAggregate + 1;
                                    }
                                    if (operatorFunction.Id == Constants.CONDITIONAL_ENDIF_OPT)
                                    {
                                        endIfAggregate = endIfAggregate + 1;
                                        // An END_IF with no open IF on the stack is reported with
                                        // IF_MISSING instead of popping.
                                        if (ifCounter.Count > 0)
                                        {
                                            ifCounter.Pop();
                                        }
                                        else
                                        {
                                            objvalresult.Isvalid = false;
                                            objvalresult.ErrorMessages.AddRange(AppendLineNumberInError(new List<string>()
                                        {
                                            string.Format(mResourceManager.GetString("ERROR_IF_MISSING") ,operatorFunction.Name)
                                        }, lineNumber));
                                        }
                                    }
                                    // Counts are program-wide, so IF, ELSE, END_IF followed by
                                    // another ELSE gives 2 ELSE against 1 IF; only a line exactly
                                    // equal to the ELSE name, untrimmed and case-sensitive, is
                                    // reported.
                                    if (elseAggregate > ifAggregate)
                                    {
                                        if (szExprmain.Equals(IfStatementoperators.First(o => o.Id == Constants.CONDITIONAL_ELSE_OPT).Name))
                                        {
                                            objvalresult.Isvalid = false;
                                            objvalresult.ErrorMessages.AddRange(AppendLineNumberInError(new List<string>()
                                            {
                                                mResourceManager.GetString("ERROR_INVALID_EXPRESSION")
                                            }, lineNumber));
                                        }
                                    }
                                    // END_IF must be the name plus one ';' after space removal,
                                    // ignoring case, so END_IF alone or END_IF;; is reported.
                                    if (operatorFunction.Id == Constants.CONDITIONAL_ENDIF_OPT && !RemoveSpace(szExprmain).Equals(operatorFunction.Name + ";", StringComparison.OrdinalIgnoreCase))
                                    {
                                        objvalresult.Isvalid = false;
                                        objvalresult.ErrorMessages.AddRange(AppendLineNumberInError(new List<string>()
                                        {
                                            mResourceManager.GetString("ERROR_INVALID_EXPRESSION")
                                        }, lineNumber));
                                    }
                                    isvalidate = false;
                                }
                            }
                        }
                        //Does not contail if else keywords then must end with ;
                        if (isvalidate && !szExprmain.Trim().EndsWith(";"))
                        {
                            // Every other line must end in ';' once any trailing comment is cut
                            // off, so A := 1; // note passes and A := 1 does not.
                            objvalresult.Isvalid = false;
                            objvalresult.ErrorMessages.AddRange(
                                AppendLineNumberInError(new List<string>()
                                    { mResourceManager.GetString("ERROR_EOL_MISSING") }, lineNumber));
                        }                
                        
                        // capture line number
                        // line number should be added to any error generated due to invalid expression
                        // Split based On ';'
                       List<string> expList = szExprmain.Split(Semicolon).Where(x => !string.IsNullOrEmpty(x.Trim())).ToList();
                        // Statements split at ';' are checked one by one under the same line
                        // number: A:=1; B:=2; gives two, and an IF line without ';' gives one.
                        if (expList.Count>=1)
                        {
                            
                            foreach (string szExpr in expList)
                            {
                                // A fresh Parser per statement keeps its validationResult limited
                                // to that statement until it is merged below.
                                Parser parser = new Parser();
                                //Tokenize expression
                                Tokenizer tokenizer = new Tokenizer(szExpr);

                                //Replace all Tags with respective source variables
                                for (int i = 0; i < tokenizer.m_strarrTokens.Count; i++)
                                {
                                    // Tags become source names before ValidateToken, since
                                    // operands holds sources. The inner loop keeps scanning after
                                    // a match, so if a replacement source equals a later
                                    // variable's tag, the token is replaced again.
                                    foreach (VariableEntry item in SimuGeneralMethods.SimuVariables)
                                    {
                                        if (tokenizer.m_strarrTokens[i].Equals(item.Tag))
                                        {
                                            tokenizer.m_strarrTokens[i] = item.Source;
                                        }
                                    }
                                }                                

                                //Validate tokens and get the context free grammar tokens
                                List<string> expTokens = ValidateToken(tokenizer?.m_strarrTokens, ref parser.validationResult);
                                if (parser.validationResult.Isvalid)
                                {
                                    // Object creation for RPN expression
                                    ArrayList rpnExpression = new ArrayList();
                                    //Check if expression contain Function Expression
                                    bool isFunction = false;
                                    //validate function expression and RPN
                                    string fnExpression = string.Join("", expTokens);
                                    // Joined tokens containing '(' form a call when the text
                                    // before the first '(' is the source of a FUNCTION-class
                                    // variable; such calls get their RPN from
                                    // GetFunctionExpression and are not evaluated.
                                    if (fnExpression.Contains("("))
                                    {
                                        //Get fnName before function brace
                                        string fnName = fnExpression.Split("(".ToCharArray()[0])[0];

                                        if (SimuGeneralMethods.SimuVariables.Exists(v =>
                                            v.Source.Equals(fnName) && v.Class == VarClass.FUNCTION))
                                        {
                                            //Set flag for Get RPN For Function Call Expression
                                            isFunction = true;

                                            //Get RPN For FB tokens List
                                            rpnExpression = parser.GetFunctionExpression(fnExpression, fnName);
                                        }
                                    }

                                    //Get RPN for general expressions
                                    if (!isFunction)
                                    {
                                        rpnExpression = parser.GetRPNNotation(expTokens, out bool isAssignment);

                                        if (isAssignment)
                                        {
                                            rpnExpression.Add(".");//assignment end character required for interpreter  
                                        }

                                        if ((rpnExpression != null) && parser.validationResult.Isvalid)
                                        {
                                            // A statement whose RPN is a single END_IF or ELSE
                                            // operator is not evaluated; every other valid one is,
                                            // and its result text, prefixed with a space, becomes
                                            // one ResultMessage entry.
                                            if (!(rpnExpression.Count == 1 && (rpnExpression[0] is IOperator &&
                                                  (((Operator)rpnExpression[0]).Value.Equals("END_IF") || ((Operator)rpnExpression[0]).Value.Equals("ELSE")))))
                                            {
                                                string resMessage = parser.EvaluateRPN(ref rpnExpression)?.ToString();
                                                objvalresult.ResultMessage.Add(" " + resMessage);
                                            }
                                        }
                                    }

                                    //Add Expression to runExpressionList
                                    if (parser.validationResult.Isvalid)
                                    {
                                        // Only statements still valid after conversion and
                                        // evaluation are kept, in program order, which
                                        // EndElseIfBlocks relies on when pairing IF and END_IF.
                                        rpnExpList.Add(rpnExpression);
                                    }
                                }
                                // Add error messages with line number
                                // set flag for validation
                                parser.validationResult.ErrorMessages =
                                    AppendLineNumberInError(parser.validationResult.ErrorMessages, lineNumber);
                                // The overall flag can only go from true to false here; statement
                                // errors are merged after getting the line number.
                                objvalresult.Isvalid = objvalresult.Isvalid && parser.validationResult.Isvalid;
                                objvalresult.ErrorMessages.AddRange(parser.validationResult.ErrorMessages);
                                objvalresult.SimulateLogMessage.AddRange(parser.validationResult.SimulateLogMessage);

                                // The generic message is added only while the whole result has no
                                // error text yet, so it appears at most once per program.
                                if (!objvalresult.Isvalid && objvalresult.ErrorMessages.Count == 0)
                                {
                                    objvalresult.ErrorMessages.AddRange(
                                        AppendLineNumberInError(
                                            new List<string>() { mResourceManager.GetString("ERROR_INVALID_EXPRESSION") },
                                            lineNumber));
                                }
                            }
                        }                        
                    }
                }
                // Each still-open IF is reported at its own line, and Stack enumeration yields the
                // most recent IF first.
                if (ifCounter?.Count > 0)
                {
                    objvalresult.Isvalid = false;
                    foreach (int v in ifCounter)
                    {
                        objvalresult.ErrorMessages.AddRange(AppendLineNumberInError(new List<string>()
                        {
                            string.Format(mResourceManager.GetString("ERROR_ENDIF_MISSING"),"IF")
                        }, v));
                    }
                    
                }
                // Checked apart from the stack, so one unclosed IF produces both this error and
                // the one above; -1 leaves the line number out.
                if (ifAggregate != endIfAggregate)
                {
                    objvalresult.Isvalid = false;
                    objvalresult.ErrorMessages.AddRange(AppendLineNumberInError(new List<string>()
                    {
                        mResourceManager.GetString("ERROR_IF_END_MISMATCH")
                    }, -1));
                }
                // RPN lists reach the program only when everything passed, so an invalid program
                // keeps the RPNExpressionList it already had.
                if (objvalresult.Isvalid)
                {
                    // Add extra elseIf blocks to the RPN statement
                    // maintain order of if end_if statements
                    EndElseIfBlocks(ref rpnExpList);
                    //Add this executable  RPNExpression in to file object
                    file.RPNExpressionList = rpnExpList;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from EndElseIfBlocks, makes the result invalid and
                // adds its message after the errors already collected.
                objvalresult.Isvalid = false;
                objvalresult.ErrorMessages.Add(ex.Message);

            }

            //For handling empty program
            if (analyzedProgram?.Trim()?.Length <= 0)
            {
                // Runs for text that is empty or whitespace only, and a null text skips it because
                // a lifted comparison with null is false. Such a program still counts as valid
                // with an empty RPN list, and this note names it in upper case.
                objvalresult.ResultMessage.Add(file.Name.ToUpper() + mResourceManager.GetString("EMPTY_PROGRAM"));
            }

            return objvalresult;
        }

        /// <summary>
        /// Walks a copy of each statement list so that inserting into the real lists does not shift
        /// the positions being read. The stack holds one ELSIF count per open IF, and at END_IF
        /// that many extra END_IF entries go in before the original. For IF, ELSIF, ELSIF, END_IF
        /// the count is 2, so three END_IF entries end up in the list.
        /// </summary>
        private void EndElseIfBlocks(ref List<ArrayList> rpnExpList)
        {
            var rpnExpressionClone = rpnExpList.Clone();
            var stack = new Stack<int>();
            for (int i = 0; i < rpnExpressionClone.Count; i++)
            {
                for (int j = 0; j < rpnExpressionClone[i].Count; j++)
                {
                    // Entries are compared by their ToString text.
                    var item = rpnExpressionClone[i][j].ToString();
                    if (item.Equals("IF"))
                    {
                        stack.Push(0);
                    }
                    else if (item.Equals("ELSIF"))
                    {
                        // An ELSIF or END_IF with no IF on the stack makes Pop throw, which
                        // IsValid's catch turns into an invalid result.
                        var num = stack.Pop();
                        num++;
                        stack.Push(num);
                    }
                    else if (item.Equals("END_IF"))
                    {
                        var num = stack.Pop();
                        if (num > 0)
                        {
                            //EndElseif n times where n = 1 + no of Elseif up to that block
                            for (int k = 0; k < num; k++)
                            {
                                // Copies go in at the END_IF's position in the copy, which for a
                                // statement list holding one END_IF is its position in the real
                                // list too.
                                rpnExpList[i].Insert(j, rpnExpressionClone[i][j]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validate Expression
        /// </summary>
        /// <param name="m_expTokens"> Expression Tokens</param>
        /// <param name="validationResult"> Validation Result</param>
        /// <returns></returns>
        public List<string> ValidateToken(List<string> m_expTokens, ref ValidationResult validationResult)
        {
            List<string> ContextFreeGrammar = new List<string>();
            List<string> ValidationResult = new List<string>();
            List<string> ErrorMessages = new List<string>();
            // counter indexes m_expTokens and tokenOffset indexes ContextFreeGrammar; they differ
            // by two after each merged struct member.
            int counter = 0;
            int tokenOffset = 0;
            int ifContext = 0;
            try
            {
                foreach (string token in m_expTokens)
                {
                    bool isIdentifier = false;
                    bool isStatus = true;
                    if (token.Equals("IF", StringComparison.OrdinalIgnoreCase) || token.Equals("ELSIF", StringComparison.OrdinalIgnoreCase))
                        ifContext++;
                    else if (token.Equals("THEN", StringComparison.OrdinalIgnoreCase))
                    {

                    }
                    else if (token.Equals("END_IF", StringComparison.OrdinalIgnoreCase))
                        ifContext = Math.Max(0, ifContext - 1);

                    // A lone '=' is accepted as a comparison only after an IF or ELSIF token in
                    // the same statement; elsewhere, unless a ':' token precedes it, it is
                    // reported as an unknown identifier.
                    if (token == "=")
                    {
                        if (!(counter > 0 && (m_expTokens[counter - 1] == ":")))
                        {
                            if (ifContext <= 0)
                            {
                                isStatus = false;
                                ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_UNKNOWN_IDENTIFIER"), token));
                            }

                        }
                    }

                    // Tokens outside operators, operands and the extra symbols are still accepted
                    // if made only of digits and '-', like -5, or if they match the T# time
                    // pattern.
                    if (!operators.Contains(token) && !operands.Contains(token) && !supportedSymbolicCharacters.Contains(token))
                    {
                        // checks if string contains alphabets and special characters
                        if (!token.All(x => char.IsDigit(x) || x.Equals('-')) && !SimuGeneralMethods.timeRegexWithMandatoryTHash.IsMatch(token))
                        {
                            isStatus = false;

                            // The T# message does not stop the checks below: T#5x also fails the
                            // letters-or-digits test and the decimal parse, so it adds a
                            // not-recognized message too.
                            if (token.StartsWith("T#", StringComparison.OrdinalIgnoreCase))
                            {
                                ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_INVALID_TIME_FORMAT"), token));
                            }

                            // If token is digit then handle -ve numbers
                            // else add specific splchar error message
                            //Check if special characters

                            //for special characters
                            if (token.Length == 1 && (char.IsSeparator(Convert.ToChar(token)) || char.IsControl(Convert.ToChar(token)) ||
                                    char.IsSymbol(Convert.ToChar(token))))
                            {
                                ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_UNSUPPORTED_SYMBOL"), token));
                            }
                            //For alphabets
                            else if (token.Length >= 1 && token.All(x => char.IsLetterOrDigit(x)))
                            {
                                // Member check: the token two back must be the source of a STRUCT
                                // variable, and the function named by that variable's
                                // FunctionBlock must list this token among its output parameters.
                                if (counter > 0 && m_expTokens[counter - 1].Equals("."))
                                {
                                    //Check if it is structure member
                                    if (SimuGeneralMethods.SimuVariables.Any(v =>
                                        v.Source.Equals(m_expTokens[counter - 2]) &&
                                        v.Type == VarDataType.STRUCT))
                                    {
                                        isStatus = SimuGeneralMethods.SimuFunctions.FirstOrDefault(f =>
                                                f.Name.Equals(SimuGeneralMethods.SimuVariables.First(v =>
                                                    v.Source.Equals(m_expTokens[counter - 2])).FunctionBlock))
                                            ?.OutputParam.Any(p => p.Name.Equals(token)) == true;
                                    }
                                }
                                if (!isStatus)
                                {
                                    ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_UNKNOWN_IDENTIFIER"), token));
                                }
                                else
                                {
                                    // The struct name and '.' already added are removed so the
                                    // merged entry replaces them; for S, ., Q the list ends with
                                    // one entry S.Q, and tokenOffset moves back by 2.
                                    ContextFreeGrammar.RemoveAt(tokenOffset - 1);
                                    ContextFreeGrammar.RemoveAt(tokenOffset - 2);
                                    isIdentifier = true;

                                    tokenOffset -= 2;
                                }
                            }
                            //Add basic error message for unrecognized key
                            else if (decimal.TryParse(token, out _))
                            {
                                ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_DECIMAL_NOT_SUPPORTED"), token));

                            }
                            else
                            {
                                ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_NOT_RECOGNIZED"), token));
                            }
                        }
                    }

                    // set validity flag and add to validation string if error exists
                    if (!isStatus)
                        ValidationResult.Add(token);

                    // Add token to CFG string and set pointer to it , it contains more info than original token
                    if (isIdentifier)
                        ContextFreeGrammar.Add(m_expTokens[counter - 2] + m_expTokens[counter - 1] + token);
                    else
                        ContextFreeGrammar.Add(token);
                    counter++;
                    tokenOffset++;
                }

                // _Validation flag is triggered true  when no error exists in generating CFG string
                validationResult.Isvalid = validationResult.Isvalid && ValidationResult?.Count == 0;

            }
            catch (Exception e)
            {
                // On an exception the grammar list built so far is still returned, with the
                // message added to the errors.
                validationResult.Isvalid = false;
                ErrorMessages.Add(e.Message);
            }

            // Append temporary error messages to validation result error
            validationResult.ErrorMessages.AddRange(ErrorMessages);

            // Return formatted CFG 
            return ContextFreeGrammar;
        }

        /// <summary>
        /// Builds a new list and leaves the input as is; the line number and the message are the
        /// two format arguments of ERROR_COMPILATION, and -1 passes an empty line number.
        /// </summary>
        private List<string>
            AppendLineNumberInError(List<string> errorMessages, int linenumber)
        {
            List<string> errorList = new List<string>();
            foreach (string err in errorMessages)
            {
                errorList.Add(string.Format(mResourceManager.GetString("ERROR_COMPILATION"),
                    linenumber == -1 ? string.Empty : linenumber.ToString(), err));
            }
            return errorList;
        }

        /// <summary>
        /// Removes only spaces and tabs after trimming, so IF (A = 1) THEN becomes IF(A=1)THEN and
        /// both spacing styles meet the ')THEN' tests.
        /// </summary>
        private string RemoveSpace(string exp)
        {
            return exp.Trim().Replace(" ", "").Replace("\t", "");
        }
    }
}
