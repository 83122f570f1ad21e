/*
 * Runs validation, hex generation and simulation for the simulator's programs. ValidatePrograms
 * walks the shared SimuGeneralMethods.SimuPrograms list, validates each program through the
 * injected IFileValidator, and merges the outcomes into one result. GenerateHex, and
 * SimulateProgram except on later debugger cycles, create a fresh Parser and call GenerateRecords
 * first. They continue to the hex file or the simulation output only while the parser's result
 * stays valid, and they return that parser's validationResult.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using Ralsanix.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;

namespace Ralsanix.Validator
{
    public class ValidateService
    {
        #region - ResourceManager -
        private readonly ResourceManager mResourceManager;

        #endregion

        private IFileValidator Validator { get; }

        public ValidateService(IFileValidator validator)
        {
            mResourceManager = new ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", Assembly.GetExecutingAssembly());
            Validator = validator;
        }

        public ValidationResult ValidatePrograms()
        {
            // All lists are created up front so that the merging below can call AddRange on the
            // aggregate without null checks.
            ValidationResult validationResult = new ValidationResult { Isvalid = true, ErrorMessages = new List<string>(), ResultMessage = new List<string>(), SimulateLogMessage = new List<string>() };

            if (SimuGeneralMethods.SimuPrograms != null && SimuGeneralMethods.SimuPrograms.Count > 0)
            {
                for (int i = 0; i <= SimuGeneralMethods.SimuPrograms.Count - 1; i++)
                {
                    Program program = SimuGeneralMethods.SimuPrograms[i];
                    if (program != null)
                    {
                        ValidationResult result = ValidateProgramFile(ref program);

                        validationResult.SimulateLogMessage.AddRange(result.SimulateLogMessage ?? new List<string>());

                        // Once any program fails, Isvalid stays false. Errors are gathered only
                        // from failing programs and result messages only from passing ones, while
                        // log messages come from every non-null program.
                        if (!result.Isvalid)
                        {
                            validationResult.Isvalid = result.Isvalid;
                            validationResult.ErrorMessages.AddRange(result.ErrorMessages ?? new List<string>());
                        }
                        else
                        {
                            validationResult.ResultMessage.AddRange(result.ResultMessage ?? new List<string>());
                        }
                    }
                }
            }
            return validationResult;
        }

        private ValidationResult ValidateProgramFile(ref Program programfile)
        {
            ValidationResult validationResult = this.Validator.Validatefile(ref programfile);

            programfile.IsValid = validationResult.Isvalid;

            if (!validationResult.Isvalid)
            {
                // The program name is prepended with no separator, so a program named P1 with
                // error X yields P1X.
                var programErrorHeadText = $"{programfile.Name}";

                validationResult.ErrorMessages = validationResult.ErrorMessages.Select(x => programErrorHeadText + x).ToList();

                programfile.ErrorMessage = validationResult.ErrorMessages;
            }

            return validationResult;
        }

        public ValidationResult GenerateHex(string fileName = "")
        {
            Parser parser = new Parser();

            if (this.GenerateRecords(parser))
            {
                parser.CreateHexFile(fileName);
            }

            return parser.validationResult;
        }

        public async Task<ValidationResult> SimulateProgram(Action<ValidationResult> callback, bool isFromDebugger = false, bool isFirstCycle = false, bool isSingleStep = false, ushort setupCnt = 0, ushort mainCount = 0, ushort pNxtStepId = 0, bool isSetupOnly = false, bool isFromContinue = false, bool singleClicked = false)
        {
            Parser parser = new Parser();

            // Records are rebuilt outside the debugger, on a debugger's first cycle, or on a
            // single step. For example, isFromDebugger true with isFirstCycle and isSingleStep
            // both false takes the else branch.
            if (((isFirstCycle && isFromDebugger) || (!isFromDebugger)) || isSingleStep)
            {
                if (this.GenerateRecords(parser))
                    await parser.GetOutput(callback, isFromDebugger, isFirstCycle, isSingleStep, setupCnt, mainCount, pNxtStepId, isSetupOnly, isFromContinue, singleClicked);
            }
            else
            {
                // This path skips GenerateRecords and passes false or zero for the single-step,
                // counter, step id, setup-only and continue arguments.
                await parser.GetOutput(callback, isFromDebugger, isFirstCycle, false, 0, 0, 0, false, false, singleClicked);
            }

            return parser.validationResult;
        }

        public bool GenerateRecords(Parser parser)
        {
            // The wait cursor is shown only while FillFunctionOutParameters runs.
            GeneralMethods.CursorAnimation(CursorState.Wait);

            parser.FillFunctionOutParameters();

            GeneralMethods.CursorAnimation(CursorState.End);

            return parser.validationResult.Isvalid;
        }
    }
}
