/*
 * Prepares a Program for expression validation. It wipes results left by an earlier run, takes the
 * plain text of the program's rich-text Document, splits it into distinct non-blank tokens, and
 * keeps only the simulator operators and variables that those tokens mention. ValidateExpression
 * then checks the program using these filtered lists. Tokenizing must therefore run before the two
 * filtering steps, because both of them read programfile.Tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Documents;
using Ralsanix.Common;
using Ralsanix.Common.SimuResource;
using Ralsanix.Interfaces;

namespace Ralsanix.Validator
{

    public class FileValidator : IFileValidator
    {
        #region - ResourceManager -
        private readonly ResourceManager mResourceManager;
        #endregion

        public FileValidator()
        {
            mResourceManager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());
        }

        public ValidationResult Validatefile(ref Program programfile)
        {
            // Clearing comes first so that even a program with no Document does not keep tokens,
            // records or errors from a previous validation.
            ClearProgramFileOldData(ref programfile);

            if (programfile.Document == null)
            {
                // A missing Document counts as valid, and this result leaves ErrorMessages and the
                // other lists null, which ValidateService's null-coalescing tolerates.
                return new ValidationResult { Isvalid = true };
            }

            TokenizeString(ref programfile);

            SetOperators(ref programfile);
            SetOperands(ref programfile);

            var validateexp = new ValidateExpression();

            return validateexp.IsValid(ref programfile);
        }

        private void ClearProgramFileOldData(ref Program programfile)
        {
            programfile.TokenRegexPattern = string.Empty;
            programfile.Tokens = null;
            programfile.ProgramOperands = null;
            programfile.ProgramOperators = null;
            programfile.IsValid = false;
            programfile.ErrorMessage = null;
            programfile.Instructions = null;
            programfile.FileRecordBytes = null;
            programfile.RPNExpressionList = null;
            programfile.UVarRecordBytes = null;
            programfile.FunctionOutParams = null;
            programfile.FunctionRecordBytes = null;
        }

        private void TokenizeString(ref Program programfile)
        {
            var text = new TextRange(programfile.Document.ContentStart, programfile.Document.ContentEnd).Text;

            if (text?.Length != 0)
            {
                Tokenizer tokenizer = new Tokenizer(text);

                programfile.TokenRegexPattern = tokenizer.m_RegEx.ToString();

                // Duplicates are dropped before the list is built and blank tokens afterwards; for
                // example, tokens A, space, A, := become A and :=.
                var tokens = programfile.Tokens = new List<ProgramToken>();
                (tokenizer.m_strarrTokens?.Distinct()).ToList().ForEach(x =>
                {
                    tokens.Add(new ProgramToken
                    {
                        Name = x
                    });
                });

                // Remove spaces
                programfile.Tokens.RemoveAll(y => string.IsNullOrEmpty(y.Name.Trim()));
            }
        }

        private void SetOperators(ref Program programfile)
        {
            var tokens = new List<ProgramToken>(programfile?.Tokens ?? new List<ProgramToken>());

            // Matching uses exact string equality on Name, so an operator is kept only if some
            // token spells it identically.
            programfile.ProgramOperators = SimuGeneralMethods.SimuOperators.Where(x => tokens.Select(y => y.Name).Contains(x.Name)).ToList();
        }

        private void SetOperands(ref Program programfile)
        {
            var tokens = new List<ProgramToken>(programfile?.Tokens ?? new List<ProgramToken>());

            // A variable is kept when a token equals its Source, or equals its Tag when that Tag
            // is not null or empty.
            programfile.ProgramOperands = SimuGeneralMethods.SimuVariables.Where(x => tokens.Select(y => y.Name).Contains(x.Source) || (!string.IsNullOrEmpty(x.Tag) && tokens.Select(y => y.Name).Contains(x.Tag))).ToList();

        }
    }
}
