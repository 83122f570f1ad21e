/*
 * Drives a native program engine in Simulator.dll. It hands the engine platform limits and logging
 * callbacks, loads a compiled program byte array, writes input variable values, runs cycles or
 * single steps, and reads variable values back into the shared simulation model in
 * Common.SimuGeneralMethods. GetSimulatedOutput runs a continuous loop, GetOutputForSingleCycle
 * runs one cycle or one step, BuildProject loads and unloads a program as a check, and SetVarValue
 * copies one variable. Besides that shared model, they also share the static fields cycleTime,
 * ind, isSetupExecuted and SimulateLogs. Platform init runs only while needInit is set, and
 * seldelinInitProg must succeed before any cycle runs. Within a cycle the order is: write SINPUT
 * values by type, run setup steps once, run main steps, read values back, then report through the
 * caller's callback; engine logs are formatted, stored in SimulateLogs and raised through
 * OnLogReceived.
 */
using Ralsanix.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Ralsanix.Validator
{
    /// <summary>
    /// Class for simulation
    /// </summary>
    public static partial class Simulate
    {
        /// <summary>
        /// Resource manager.
        /// </summary>
        static readonly System.Resources.ResourceManager mResourceManager = new System.Resources.ResourceManager("Ralsanix.Validator.Resources.ValidatorResource", System.Reflection.Assembly.GetExecutingAssembly());
        // Callback for Debug level log.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DbgLogDelegate(uint id, ushort line, ref SeldelinLogParams logParam,string str, bool fConst);
        // Callback for Error level log.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ErrLogDelegate(uint id, ushort line, ref SeldelinLogParams logParam, string str, bool fConst);
        // Callback for Info level log.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void InfoLogDelegate(uint id, ushort line, ref SeldelinLogParams logParam, string str, bool fConst);
        /// <summary>
        /// Handler type for OnLogReceived; the formatted log string is passed as Sender, not an
        /// object that raised the event.
        /// </summary>
        public delegate void ValueChangedEventHandler(Object Sender);
        // Callback for mutex lock.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LockDelegate();
        // Callback for mutex unlock.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UnlockDelegate();
        // Callback for Warning level log.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void WarnLogDelegate(uint id, ushort line, ref SeldelinLogParams logParam, string str, bool fConst);
        /// <summary>
        /// Seldelin error codes.
        /// </summary>
        private enum SELDELIN_ERROR_CODE_ENUM
        {
            /// <summary>
            /// Return codes from the native calls; only SELDELIN_SUCCESS (0) lets the callers here
            /// go on, and res.ToString() puts the member name into error messages, or the plain
            /// number if the engine returns a value outside this list.
            /// </summary>
            SELDELIN_SUCCESS = 0,
            /// <summary>
            /// Set to 1 explicitly; every member after it takes the previous value plus one, so
            /// SELDELIN_ERR_INVALID_INDEX is 2 and the last member, SELDELIN_ERR_STEP_SIZE_EXCEED,
            /// is 42. Inserting or reordering members shifts every later value and changes which
            /// name a native return code maps to.
            /// </summary>
            SELDELIN_ERR_NOT_INIT = 1, 
            SELDELIN_ERR_INVALID_INDEX, 
            SELDELIN_ERR_NULL_PARAM, 
            SELDELIN_ERR_INVALID_PARAM, 
            SELDELIN_ERR_INVALID_DATA_TYPE, 
            SELDELIN_ERR_INVALID_DATA_SIZE, 
            SELDELIN_ERR_INVALID_VALUE, 
            SELDELIN_ERR_INVALID_CRC, 
            SELDELIN_ERR_NULL_VAR, 
            SELDELIN_ERR_INVALID_CONFIG_PARAM, 
            SELDELIN_ERR_INVALID_PAYLOAD_SIZE, 
            SELDELIN_ERR_UNSUPPORTED_VERSION, 
            SELDELIN_ERR_INVALID_FDR_ID, 
            SELDELIN_ERR_INVALID_FDR_SEQ_ID, 
            SELDELIN_ERR_FDR_CONTINUE, 
            SELDELIN_ERR_READ_CONFIG_RECORD, 
            SELDELIN_ERR_INVALID_CONFIG_RECORD, 
            SELDELIN_ERR_INVALID_CONFIG_RECORD_SIZE, 
            SELDELIN_ERR_INVALID_RECORD, 
            SELDELIN_ERR_DUPLICATE_RECORD, 
            SELDELIN_ERR_INVALID_RECORD_ID, 
            SELDELIN_ERR_TOO_MANY_FBS, 
            SELDELIN_ERR_INVALID_FB_TYPE_ID, 
            SELDELIN_ERR_INVALID_NUM_FB_PARAMS, 
            SELDELIN_ERR_INVALID_INSTRUCTION_TYPE, 
            SELDELIN_ERR_INVALID_INSTRUCTION_FORMAT, 
            SELDELIN_ERR_INVALID_OPERATOR_TYPE, 
            SELDELIN_ERR_INVALID_STEP_TYPE, 
            SELDELIN_ERR_INVALID_NUM_STEP_INPUTS, 
            SELDELIN_ERR_INVALID_STEP_INPUT, 
            SELDELIN_ERR_INVALID_STEP_INDEX, 
            SELDELIN_ERR_INVALID_OPERATOR_STEP, 
            SELDELIN_ERR_MAPPING_EXCEED_PAYLOAD, 
            SELDELIN_ERR_CONFIG_NOT_LOADED, 
            SELDELIN_ERR_SUB_COMPONENT_OOS, 
            SELDELIN_ERR_IF_OP_BLOCK_CONTINUE, 
            SELDELIN_ERR_STACK_FULL, 
            SELDELIN_ERR_STACK_EMPTY, 
            SELDELIN_ERR_IF_BLOCK_INCOHERENT, 
            SELDELIN_ERR_PROGRAM_INCOHERENT, 
            SELDELIN_ERR_INVALID_OBJ_TYPE, 
            /// <summary>
            /// BuildProject tolerates this one code when IsSeldelinProgramSizeExceedAllow is set;
            /// every other non-zero code fails the build.
            /// </summary>
            SELDELIN_ERR_STEP_SIZE_EXCEED
        }
        /// <summary>
        /// Passed by ref to seldelinInit; with sequential layout each delegate field is marshaled
        /// as a native function pointer in declaration order, so the field order decides which
        /// callback the engine finds in each slot.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SeldelinCallbackFunctions
        {
            // Callback functions; must be set by user
            public InfoLogDelegate infoLogDelegate;
            public WarnLogDelegate warnLogDelegate;
            public ErrLogDelegate errLogDelegate;
            public DbgLogDelegate dbgLogDelegate;
            public LockDelegate lockDelegate;
            public UnlockDelegate unlockDelegate;
        }
        /// <summary>
        /// Parameter block handed by ref to each log callback; the handlers here accept it but
        /// build their text only from id, line, fConst and str.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SeldelinLogParams
        {
          /// <summary>
          /// Fixed-size buffer stored inline in the struct as ten 32-bit values, not as a reference
          /// to a managed array, followed by the one-byte count; reading it needs an unsafe
          /// context.
          /// </summary>
          public unsafe fixed uint param[10];
          public byte numParams;
        }
        /// <summary>
        /// Platform limits handed to seldelinInit. The per-type limits are in the order bool, byte,
        /// usint, sint, word, uint, int, dword, udint, dint, time.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SeldelinPlatformParams
        {
            /// <summary>
            /// Filled field by field in InitProjPlatform from
            /// Common.SimuGeneralMethods.PlatformParameters; sequential layout means the field
            /// order and widths (one 32-bit value, four 16-bit values, then three inline arrays)
            /// set the byte layout the engine receives.
            /// </summary>
            public UInt32 maxFdrSize;
            public UInt16 maxNestedIfLevels;
            public UInt16 maxProgMainSteps;
            public UInt16 maxProgSetupSteps;
            public UInt16 maxFbInstancesPerType;
            /// <summary>
            /// ByValArray with SizeConst 11 marshals each array inline as 11 16-bit slots, one per
            /// data type in the order given in the summary; GetVarLimits builds 11 entries on both
            /// of its branches so every slot is filled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public UInt16[] maxUvars;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public UInt16[] maxSvarIn;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public UInt16[] maxSvarOut;
        }

        #region Dllimports
        /// <summary>
        /// Every import uses Cdecl, the same convention as the UnmanagedFunctionPointer attributes
        /// on the callback delegates. This one returns a 16-bit engine version number.
        /// </summary>
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt16 seldelinGetVersion();
        /// <summary>
        /// Takes the platform limits and the callback table by ref, so the engine gets pointers to
        /// marshaled copies of both structs for the duration of the call.
        /// </summary>
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinInit(ref SeldelinPlatformParams pPlatformParams, ref SeldelinCallbackFunctions pCallbacks);
        /// <summary>
        /// Loads a compiled program: pCfgRec is marshaled as a pointer to the byte array and
        /// cfgRecSize gives its length; progId and the flags come from fixed arguments at each call
        /// site.
        /// </summary>
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinInitProg(Byte[] pCfgRec, UInt32 cfgRecSize, Byte progId, Boolean fSeq, Byte media);
        /// <summary>
        /// Resets the whole engine; the entry points call it right before seldelinInit when
        /// needInit is set.
        /// </summary>
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void seldelinReset();
        /// <summary>
        /// Unloads only the loaded program; BuildProject and ResetProgram call it.
        /// </summary>
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void seldelinResetProg();
        /// <summary>
        /// Runs up to numSteps steps at the given simulated time and writes the index of the next
        /// step to pNextStepIdx; every call site passes the shared field ind by ref, so the index
        /// written by one call is what ind holds for the next.
        /// </summary>
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinRunCycle(UInt32 time, UInt16 numSteps, ref UInt16 pNextStepIdx);

        /// <summary>
        /// Single-item copy: fSet picks the direction (SetVariableOutput writes with true,
        /// GetVariableOutput reads with false), fSvar selects the svar area, index is the engine
        /// slot, and pItem is passed by ref so the value can flow either way.
        /// </summary>
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarBool(bool fSet, bool fSvar, UInt16 index, ref Byte pItem);
        /// <summary>
        /// Block copy of numItems consecutive slots starting at index; the array is marshaled as a
        /// pointer to its elements, and numItems is expected to match the array length at every
        /// call here.
        /// </summary>
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarBoolBlock(Boolean fSet, Boolean fSvar, UInt16 index, Byte[] pBlock, UInt16 numItems);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarByte(bool fSet, bool fSvar, UInt16 index, ref Byte pItem);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarByteBlock(Boolean fSet, Boolean fSvar, UInt16 index, Byte[] pBlock, UInt16 numItems);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarWord(bool fSet, bool fSvar, UInt16 index, ref UInt16 pItem);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarWordBlock(Boolean fSet, Boolean fSvar, UInt16 index, UInt16[] pBlock, UInt16 numItems);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarDword(bool fSet, bool fSvar, UInt16 index, ref UInt32 pItem);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarDwordBlock(Boolean fSet, Boolean fSvar, UInt16 index, UInt32[] pBlock, UInt16 numItems);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarUsint(bool fSet, bool fSvar, UInt16 index, ref Byte pItem);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarUsintBlock(Boolean fSet, Boolean fSvar, UInt16 index, Byte[] pBlock, UInt16 numItems);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarUint(bool fSet, bool fSvar, UInt16 index, ref UInt16 pItem);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarUintBlock(Boolean fSet, Boolean fSvar, UInt16 index, UInt16[] pBlock, UInt16 numItems);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarUdint(bool fSet, bool fSvar, UInt16 index, ref UInt32 pItem);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarUdintBlock(Boolean fSet, Boolean fSvar, UInt16 index, UInt32[] pBlock, UInt16 numItems);
        /// <summary>
        /// sint values travel as signed bytes, while byte and usint travel as unsigned bytes of the
        /// same width.
        /// </summary>
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarSint(bool fSet, bool fSvar, UInt16 index, ref SByte pItem);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarSintBlock(Boolean fSet, Boolean fSvar, UInt16 index, SByte[] pBlock, UInt16 numItems);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarInt(bool fSet, bool fSvar, UInt16 index, ref Int16 pItem);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarIntBlock(Boolean fSet, Boolean fSvar, UInt16 index, Int16[] pBlock, UInt16 numItems);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarDint(bool fSet, bool fSvar, UInt16 index, ref Int32 pItem);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarDintBlock(Boolean fSet, Boolean fSvar, UInt16 index, Int32[] pBlock, UInt16 numItems);
        /// <summary>
        /// time values move as unsigned 32-bit numbers, the same width as dword and udint.
        /// </summary>
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarTime(bool fSet, bool fSvar, UInt16 index, ref UInt32 pItem);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinCopyVarTimeBlock(Boolean fSet, Boolean fSvar, UInt16 index, UInt32[] pBlock, UInt16 numItems);

        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt16 seldelinWatchNumVars();
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt32 seldelinWatchData(UInt16 index);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern string seldelinWatchDesc(UInt16 index);
        [DllImport("Simulator.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern SELDELIN_ERROR_CODE_ENUM seldelinWatchReset(UInt16 index);

        #endregion

        /// <summary>
        /// Static callback table passed by ref to seldelinInit. While this static field holds the
        /// delegate instances they stay reachable, so the garbage collector does not reclaim the
        /// delegates behind the function pointers handed to native code.
        /// </summary>
        static SeldelinCallbackFunctions callback_struct = new SeldelinCallbackFunctions
        {
            infoLogDelegate = SimInfoLogDelegate,
            warnLogDelegate = SimWarnLogDelegate,
            errLogDelegate = SimErrLogDelegate,
            dbgLogDelegate = SimDbgLogDelegate,
            lockDelegate = SimLockDelegate,
            unlockDelegate = SimUnlockDelegate,
        };
       
        private static void SimLockDelegate()
        {
        }
        private static void SimUnlockDelegate()
        {
        }
        /// <summary>
        /// Raised synchronously from the log callbacks, so a slow handler delays the native code
        /// that issued the log.
        /// </summary>
        public static event ValueChangedEventHandler OnLogReceived;
        /// <summary>
        /// Debug-level handler; null or empty messages are dropped without being stored or raised.
        /// </summary>
        private static void SimDbgLogDelegate(uint id, ushort line, ref SeldelinLogParams logParam,string str, bool fConst)
        {
            if (!string.IsNullOrEmpty(str))
            {
                str = mResourceManager.GetString("LOG_DEBUG") + id.ToString() + " : " + line.ToString() + " : " + fConst.ToString() + " : " + str.TrimStart('\n').TrimEnd('\n').TrimStart('\t');
                // SimulateLogs is assigned by each entry point before it calls into the engine; a
                // log arriving before the first assignment would find it null.
                SimulateLogs.Add(str);
                if (OnLogReceived != null)
                {
                    // The formatted string reaches listeners at once, while the copy in
                    // SimulateLogs reaches the caller only when the entry point returns.
                    OnLogReceived?.Invoke(str);
                }
            }
        }

        /// <summary>
        /// Info-level handler; same format and trimming as the debug handler, with the LOG_INFO
        /// prefix.
        /// </summary>
        private static void SimInfoLogDelegate(uint id, ushort line,ref SeldelinLogParams logParam ,string str, bool fConst)
        {
            if (!string.IsNullOrEmpty(str))
            {
                str = mResourceManager.GetString("LOG_INFO") + id.ToString() + " : " + line.ToString() + " : " + fConst.ToString() + " : " + str.TrimStart('\n').TrimEnd('\n').TrimStart('\t');
                SimulateLogs.Add(str);
                if (OnLogReceived != null)
                {
                    OnLogReceived?.Invoke(str);
                }
            }
        }

        /// <summary>
        /// Warning-level handler; same format and trimming, with the LOG_WARN prefix.
        /// </summary>
        private static void SimWarnLogDelegate(uint id, ushort line, ref SeldelinLogParams logParam,string str, bool fConst)
        {
            if (!string.IsNullOrEmpty(str))
            {
                str = mResourceManager.GetString("LOG_WARN") + id.ToString() + " : " + line.ToString() + " : " + fConst.ToString() + " : " + str.TrimStart('\n').TrimEnd('\n').TrimStart('\t');
                SimulateLogs.Add(str);
                if (OnLogReceived != null)
                {
                    OnLogReceived?.Invoke(str);
                }
            }
        }

        /// <summary>
        /// Error-level handler; same format with the LOG_ERROR prefix. An error log does not change
        /// Isvalid or res, so a run goes on unless the engine call itself returns a failure code.
        /// </summary>
        private static void SimErrLogDelegate(uint id, ushort line, ref SeldelinLogParams logParam, string str, bool fConst)
        {
            if (!string.IsNullOrEmpty(str))
            {
                str = mResourceManager.GetString("LOG_ERROR") + id.ToString() + " : " + line.ToString() + " : " + fConst.ToString() + " : " + str.TrimStart('\n').TrimEnd('\n').TrimStart('\t');
                SimulateLogs.Add(str);
                OnLogReceived?.Invoke(str);
            }
        }

        /// <summary>
        /// Hands the project's platform limits and the log callbacks to the engine.
        /// </summary>
        private static void InitProjPlatform(ref SELDELIN_ERROR_CODE_ENUM res)
        {
            // Limits come from the shared project settings and are copied into the marshaled
            // struct; null per-type limits become zeros through GetVarLimits.
            var platform = Common.SimuGeneralMethods.PlatformParameters;
            var platformParams = new SeldelinPlatformParams
            {
                maxFdrSize = platform.MaxFdrSize,
                maxNestedIfLevels = platform.MaxNestedIfLevels,
                maxProgMainSteps = platform.MaxProgMainSteps,
                maxProgSetupSteps = platform.MaxProgSetupSteps,
                maxFbInstancesPerType = platform.MaxFbInstancesPerType,
                maxUvars = GetVarLimits(platform.MaxUvars),
                maxSvarIn = GetVarLimits(platform.MaxSvarIn),
                maxSvarOut = GetVarLimits(platform.MaxSvarOut),
            };
            // The result goes back through res; callers test it before loading a program.
            res = seldelinInit(ref platformParams, ref callback_struct);
        }

        /// <summary>
        /// Flattens a VarLimits object into the 11-slot array for SeldelinPlatformParams; a null
        /// object yields 11 zeros.
        /// </summary>
        private static UInt16[] GetVarLimits(VarLimits limits)
        {
            // This order has to stay in step with the type order listed on SeldelinPlatformParams;
            // swapping two entries would give the engine one type's limit for another.
            return limits == null ? new UInt16[11] : new UInt16[] { limits.MaxBool, limits.MaxByte, limits.MaxUsint, limits.MaxSint, limits.MaxWord,
                limits.MaxUint, limits.MaxInt, limits.MaxDword, limits.MaxUdint, limits.MaxDint, limits.MaxTime };
        }
        
        /// <summary>
        /// Messages collected by the log callbacks; each entry point replaces it with a new list at
        /// the start, so it holds only messages from the current call, and earlier results keep the
        /// copies added to them.
        /// </summary>
        public  static List<string> SimulateLogs;
        /// <summary>
        /// Entry point for the Simulate.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="functionOutParams"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        internal static ValidationResult GetSimulatedOutput(Byte[] result, List<Parameter> functionOutParams, Action<ValidationResult> callback)
        {
            // -1 clears the highlighted line; in this class only the single-step path of
            // GetOutputForSingleCycle sets it to a row again.
            Common.SimuGeneralMethods.CurrentSimulineFromSeldelin = -1;
            // Clears shown values of every variable outside SINPUT and SOUTPUT; they are filled
            // again by ReadVariableValues after a successful cycle, and types with no read there
            // (real, string, lreal) stay empty.
            Common.SimuGeneralMethods.SimuVariables.FindAll(x => (x.Class != VarClass.SINPUT && x.Class != VarClass.SOUTPUT)).ForEach(v =>
            {
                v.OutputValue = string.Empty;
            });
            // One result object is reused for every cycle of the loop and passed to the callback
            // each time, so error messages build up across cycles and Isvalid, once false, stays
            // false.
            ValidationResult validationResult = new ValidationResult
            {
                Isvalid = true,
                ErrorMessages = new List<string>(),
                SimulateLogMessage = new List<string>(),
            };
           
            SimulateLogs = new List<string>();
            var res = SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS;
            // Platform init runs only when needInit is set; seldelinReset first clears earlier
            // engine state.
            if (Common.SimuGeneralMethods.needInit)
            {
                seldelinReset();
                InitProjPlatform(ref res);
                // Cleared even when seldelinInit fails, so the next call skips init and the
                // failure shows only through res in this call.
                Common.SimuGeneralMethods.needInit = false;
            }
            // Initialize the Seldelin program for sequential execution.
            if (res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
            {
                // Loads the program bytes as program 1, the key GetHighlineRowCalculate reads from
                // SimuPrograms, with the sequential flag set; a null result array throws here
                // before the engine is reached.
                res = seldelinInitProg(result, (UInt32)result.Length, 1, true, 1);
                if (res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                {
                    // SimulationState drives the loop: null ends it, true runs one cycle per pass,
                    // and false only sleeps, leaving the engine and cycleTime untouched until the
                    // state changes.
                    while (Common.SimuGeneralMethods.SimulationState.HasValue)
                    {
                        if (Common.SimuGeneralMethods.SimulationState == true)
                        {
                            // SINPUT variables ordered by LocalIndex and grouped by type; GroupBy
                            // keeps element order within each group, so each group reaches
                            // SetVariableOutput in LocalIndex order, which the udint and time
                            // cases rely on to find index 0 first.
                            var varTypes = Common.SimuGeneralMethods.SimuVariables.OrderBy(o => o.LocalIndex).Where(s => s.Class == VarClass.SINPUT).GroupBy(type => type.Type);
                            if (varTypes != null)
                            {
                                foreach (var varTypeGroup in varTypes)
                                {
                                    // Groups whose type has no entry in SimuDatatypes, or every
                                    // group when SimuDatatypes is null, are not written to the
                                    // engine this cycle.
                                    DataTypeModel datatypeItem = Common.SimuGeneralMethods.SimuDatatypes?.FirstOrDefault(x => x.DataType == varTypeGroup?.Key);
                                    if (datatypeItem != null)
                                    {
                                        if (varTypeGroup?.Count() != 0)
                                        {
                                            // Passes the static cycleTime, which SetVariableOutput
                                            // uses for the udint and time entries at LocalIndex 0.
                                            SetVariableOutput(varTypeGroup.Key, varTypeGroup.ToList(), cycleTime, ref validationResult, ref res);
                                            if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                                            {
                                                validationResult.Isvalid = false;
                                                // The break leaves only the foreach; res is no
                                                // longer success, so both run-cycle calls are
                                                // skipped, the else branch adds a second message
                                                // ending in ", seldelinRunCycle - setup" and breaks
                                                // the while loop, and the check after the loop adds
                                                // a third.
                                                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()) + ", SetVariableOutput");
                                                break;
                                            }
                                            
                                        }
                                    }
                                }
                            }
                            // cycleTime is 0 until the first cycle advances it, so setup steps run
                            // once here; UInt16.MaxValue is the largest step count the call can
                            // take. If SimuSettings.CycleTime is 0, cycleTime never moves and this
                            // setup call repeats every cycle.
                            if (cycleTime == 0 && res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                            {
                                // Execute setup steps.
                                res = seldelinRunCycle(cycleTime, UInt16.MaxValue, ref ind);
                            }
                            if (res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                            {
                                // Main steps run at the same simulated time as setup on the first
                                // cycle; values are read back only when this call succeeds.
                                res = seldelinRunCycle(cycleTime, UInt16.MaxValue, ref ind);
                                if (res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                                {
                                    ReadVariableValues(functionOutParams, ref res, ref validationResult);
                                }
                                else
                                {
                                    validationResult.Isvalid = false;
                                    validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()) + ", seldelinRunCycle - main");
                                    break;
                                }
                            }
                            else
                            {
                                validationResult.Isvalid = false;
                                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()) + ", seldelinRunCycle - setup");
                                break;
                            }

                            // Reports after every successful cycle; the callback runs on this
                            // thread, so the next cycle starts only after it returns.
                            callback.Invoke(validationResult);
                            // Advances simulated time by the configured cycle length, so with
                            // CycleTime 100 the cycles see 0, 100, 200. Because it is static,
                            // cycleTime carries into the next call of either run path.
                            cycleTime += Common.SimuGeneralMethods.SimuSettings.CycleTime;
                        }
                        // Sleeps on every pass, running or paused, so a paused run polls
                        // SimulationState at the sleep interval; Thread.Sleep takes the value as
                        // milliseconds.
                        Thread.Sleep((int)Common.SimuGeneralMethods.SimuSettings.CycleSleepTime);
                    }
                }
            }
            
            // Any failure left in res adds a general message here, on top of any specific message
            // added inside the loop.
            if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
            }
            // Logs collected during the run are attached only at the end. Live listeners get them
            // through OnLogReceived.
            validationResult.SimulateLogMessage.AddRange(SimulateLogs);
            return validationResult;
        }
        /// <summary>
        /// To build Sim project.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="validationResult"></param>
        public static void BuildProject(Byte[] result, ref ValidationResult validationResult)
        {
            // Checks that a program loads without running it: init if needed, load, then unload.
            SimulateLogs = new List<string>();
            var res = SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS;
            if (Common.SimuGeneralMethods.needInit)
            {
                seldelinReset();
                InitProjPlatform(ref res);
                Common.SimuGeneralMethods.needInit = false;
            }
            // Initialize program for sequential execution.
            if (res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
            {
                // Same load call as the run paths, with the same program number and flags.
                res = seldelinInitProg(result, (UInt32)result.Length, 1, true, 1);

                // A program over the step-size limit is accepted when
                // IsSeldelinProgramSizeExceedAllow is set; the code is cleared before the failure
                // check below, so no error is added.
                if (res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_ERR_STEP_SIZE_EXCEED && Common.GeneralMethods.IsSeldelinProgramSizeExceedAllow)
                {
                    res = SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS;
                }
                // Unloads the program whatever seldelinInitProg returned, so no program stays
                // loaded after a build.
                seldelinResetProg();
            }

            if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
            }
        }
        /// <summary>
        /// Set once setup steps have run in GetOutputForSingleCycle; while it is true, later
        /// first-cycle calls skip setup, and it stays true until something sets it back to false.
        /// </summary>
        public static bool isSetupExecuted = false;
        /// <summary>
        /// Entry point for the simulation using single cycle
        /// </summary>
        /// <param name="result"></param>
        /// <param name="count"></param>
        /// <param name="functionOutParams"></param>
        /// <param name="callback"></param>
        /// <param name="isFirstCycle"></param>
        /// <returns></returns>
        internal static ValidationResult GetOutputForSingleCycle(
            Byte[] result, UInt16 setupcount, UInt16 count,
            List<Parameter> functionOutParams, Action<ValidationResult> callback,
            bool isFirstCycle = false,
            ushort pNxtStepId = 0, bool isSetupOnly = false, 
            bool isSingleStep = false, bool singleCycleClicked = false)
        {
            // Clears the highlight and the shown values of non-input, non-output variables, as
            // GetSimulatedOutput does.
            Common.SimuGeneralMethods.CurrentSimulineFromSeldelin = -1;
            Common.SimuGeneralMethods.SimuVariables.FindAll(x => (x.Class != VarClass.SINPUT && x.Class != VarClass.SOUTPUT)).ForEach(v =>
            {
                v.OutputValue = string.Empty;
            });

            // A new result object per call; it reaches the callback at most once.
            ValidationResult validationResult = new ValidationResult
            {
                Isvalid = true,
                ErrorMessages = new List<string>(),
                SimulateLogMessage = new List<string>(),
            };
           
            SimulateLogs = new List<string>();
            var res = SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS;
            // Platform init happens only on a first-cycle call with needInit set; later calls use
            // the engine as it was left.
            if (isFirstCycle && Common.SimuGeneralMethods.needInit)
            {
                seldelinReset();
                InitProjPlatform(ref res);
                Common.SimuGeneralMethods.needInit = false;
            }
            if (res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
            {
                // Initialize the Seldelin program for sequential execution.
                if (isFirstCycle)
                {
                    // The program is loaded only on a first-cycle call; later calls keep stepping
                    // the program already loaded, so their result bytes are not read.
                    res = seldelinInitProg(result, (UInt32)result.Length, 1, true, 1);
                }
                if (res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                {
                    // Runs at most once, since every path through the body ends in a break. It
                    // checks only that SimulationState has a value, so a false state still runs
                    // the cycle here, and a null state returns with nothing done.
                    while (Common.SimuGeneralMethods.SimulationState.HasValue)
                    {
                        // Inputs are written before every call, single steps included, so edits to
                        // DisplayValue take effect at the next step.
                        var varTypes = Common.SimuGeneralMethods.SimuVariables.OrderBy(o => o.LocalIndex).Where(s => s.Class == VarClass.SINPUT).GroupBy(type => type.Type);
                        if (varTypes != null)
                        {
                            foreach (var varTypeGroup in varTypes)
                            {
                                DataTypeModel datatypeItem = Common.SimuGeneralMethods.SimuDatatypes?.FirstOrDefault(x => x.DataType == varTypeGroup?.Key);
                                if (datatypeItem != null)
                                {
                                    if (varTypeGroup?.Count() != 0)
                                    {
                                        SetVariableOutput(varTypeGroup.Key, varTypeGroup.ToList(), cycleTime, ref validationResult, ref res);
                                        if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                                        {
                                            validationResult.Isvalid = false;
                                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()) + ", SetVariableOutput");
                                            break;
                                        }
                                       
                                    }
                                }
                            }
                        }
                        // Setup runs only on a first-cycle call with a positive setupcount, and
                        // only while isSetupExecuted is false; setupcount caps the setup steps.
                        // The flag is set even when the call fails.
                        if (isFirstCycle && setupcount>0 && !isSetupExecuted && res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            res = seldelinRunCycle(cycleTime, setupcount, ref ind);
                            isSetupExecuted = true;
                        }
                        if (res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            // Execute setup and next step
                           
                            if (!isSetupOnly)
                            {
                                // Step count choice: a single-cycle click runs count steps; a
                                // single-step call without IsSingleStepClick also runs count
                                // steps; every other case runs one step and then updates the
                                // highlighted row. So isSingleStep true with IsSingleStepClick
                                // true runs 1 step, and with isSingleStep and singleCycleClicked
                                // both false it also runs 1 step.
                                if (singleCycleClicked)
                                {
                                    res = seldelinRunCycle(cycleTime, count, ref ind);
                                }
                                else
                                {
                                    if (isSingleStep && !Common.SimuGeneralMethods.IsSingleStepClick)
                                    {
                                        res = seldelinRunCycle(cycleTime, count, ref ind);
                                    }
                                    else
                                    {
                                        res = seldelinRunCycle(cycleTime, 1, ref ind);
                                        if (res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                                        {
                                            // pNxtStepId is passed as currentIndex;
                                            // GetHighlineRowCalculate may run further single steps
                                            // to move past the current row, which changes ind and
                                            // the program state before values are read.
                                            Common.SimuGeneralMethods.CurrentSimulineFromSeldelin = GetHighlineRowCalculate(ind, pNxtStepId);
                                        }
                                    }
                                }
                            }
                            if (res == SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                            {
                                // Values are read after setup-only, single-step and full-cycle
                                // runs alike.
                                ReadVariableValues(functionOutParams, ref res, ref validationResult);
                            }
                            else
                            {
                                validationResult.Isvalid = false;
                                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()) + ", seldelinRunCycle - main");
                                break;
                            }
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()) + ", seldelinRunCycle - setup");
                            break;
                        }

                        // The result goes to the callback before cycleTime changes.
                        callback.Invoke(validationResult);
                        // A single step leaves cycleTime and the counts unchanged, so the next
                        // step runs at the same simulated time.
                        if (isSingleStep)
                        {
                            break;
                        }
                        // A full cycle advances simulated time by CycleTime and then calls
                        // UpdateCountsCallback, which must be set or the call throws
                        // NullReferenceException.
                        cycleTime += Common.SimuGeneralMethods.SimuSettings.CycleTime;
                        Common.SimuGeneralMethods.UpdateCountsCallback.Invoke();
                        break;
                    }
                }
            }
            // Adds the general failure message after any specific one from inside the loop.
            if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
            }
            validationResult.SimulateLogMessage.AddRange(SimulateLogs);
            return validationResult;
        }
        /// <summary>
        /// Reads the simulate variable outputs from the seldelin simulator layer.
        /// </summary>
        /// <param name="functionOutParams"></param>
        /// <param name="res"></param>
        /// <param name="validationResult"></param>
        private static void ReadVariableValues(List<Parameter> functionOutParams, ref SELDELIN_ERROR_CODE_ENUM res, ref ValidationResult validationResult)
        {
            // Exceptions from the queries, the parsing or the native reads are caught below; they
            // mark the result invalid but leave res unchanged, so a caller checking res still sees
            // success.
            try
            {
                // Nothing is read when SimuVariables is null.
                if (Common.SimuGeneralMethods.SimuVariables != null)
                {
                    // sinputVarTypes holds LOCALVAR variables grouped by type, with string_ left
                    // out; they are read with isSvar false, and their type keys decide below which
                    // function-output types get a read of their own.
                    var sinputVarTypes = Common.SimuGeneralMethods.SimuVariables.Where(s => s.Class == VarClass.LOCALVAR).GroupBy(type => type.Type).Where(t => t.Key != VarDataType.string_);
                    // localVarTypes holds SINPUT variables and globalVarTypes SOUTPUT ones, both
                    // ordered by LocalIndex and read with isSvar true.
                    var localVarTypes = Common.SimuGeneralMethods.SimuVariables.OrderBy(o => o.LocalIndex).Where(s => s.Class == VarClass.SINPUT).GroupBy(type => type.Type);
                    var globalVarTypes = Common.SimuGeneralMethods.SimuVariables.OrderBy(o => o.LocalIndex).Where(s => s.Class == VarClass.SOUTPUT).GroupBy(type => type.Type);
                    // Function output parameters grouped by type; a null functionOutParams throws
                    // here and ends in the catch before any read.
                    var outputParamVarTypes = functionOutParams.GroupBy(type => type.Type);

                    // To read the variable values from seldelin.
                    if (sinputVarTypes != null)
                    {
                        // Because isSvar is false here, GetVariableOutput appends any boolean,
                        // dint or time function outputs after the LOCALVAR values of the same type
                        // and reads them in the same block.
                        foreach (var varTypeGroup in sinputVarTypes)
                        {
                            DataTypeModel datatypeItem = Common.SimuGeneralMethods.SimuDatatypes?.FirstOrDefault(x => x.DataType == varTypeGroup?.Key);
                            if (datatypeItem != null)
                            {
                                if (varTypeGroup?.Count() != 0)
                                {
                                    GetVariableOutput(false, varTypeGroup.Key, varTypeGroup.ToList(), ref validationResult, functionOutParams, ref res);
                                    if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                                    {
                                        validationResult.Isvalid = false;
                                        validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()) + ", GetVariableOutput");
                                        // The break stops only this loop; the later loops still
                                        // run, and because res now holds the failure, the first
                                        // group of each later loop skips its native call, adds
                                        // error messages and stops that loop.
                                        break;
                                    }
                                    
                                }
                            }
                        }
                    }

                    if (localVarTypes != null)
                    {
                        foreach (var varTypeGroup in localVarTypes)
                        {
                            DataTypeModel datatypeItem = Common.SimuGeneralMethods.SimuDatatypes?.FirstOrDefault(x => x.DataType == varTypeGroup?.Key);
                            if (datatypeItem != null)
                            {
                                if (varTypeGroup?.Count() != 0)
                                {
                                    // SINPUT values are read back with isSvar true, so no function
                                    // outputs are appended.
                                    GetVariableOutput(true, varTypeGroup.Key, varTypeGroup.ToList(), ref validationResult, functionOutParams, ref res);
                                    if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                                    {
                                        validationResult.Isvalid = false;
                                        validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()) + ", GetVariableOutput");
                                        break;
                                    }
                                    
                                }
                            }
                        }
                    }
                    if (globalVarTypes != null)
                    {
                        foreach (var varTypeGroup in globalVarTypes)
                        {
                            DataTypeModel datatypeItem = Common.SimuGeneralMethods.SimuDatatypes?.FirstOrDefault(x => x.DataType == varTypeGroup?.Key);
                            if (datatypeItem != null)
                            {
                                if (varTypeGroup?.Count() != 0)
                                {
                                    GetVariableOutput(true, varTypeGroup.Key, varTypeGroup.ToList(), ref validationResult, functionOutParams, ref res);
                                    if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                                    {
                                        validationResult.Isvalid = false;
                                        validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()) + ", GetVariableOutput");
                                        break;
                                    }
                                    
                                }
                            }
                        }
                    }
                    if (outputParamVarTypes != null)
                    {
                        foreach (var varTypeGroup in outputParamVarTypes)
                        {
                            // Function-output types with no LOCALVAR group of the same type,
                            // compared by name, get their own read. The empty list makes
                            // GetVariableOutput read from index 0 and, for boolean, dint and time,
                            // fill only the function outputs; other types read zero items and
                            // change nothing.
                            if (!sinputVarTypes.Any(t => t.Key.ToString().Equals(varTypeGroup.Key.ToString())))
                            {
                                GetVariableOutput(false, varTypeGroup.Key, new List<VariableEntry>(), ref validationResult, functionOutParams, ref res);
                                if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                                {
                                    validationResult.Isvalid = false;
                                    validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()) + ", GetVariableOutput");
                                    break;
                                }
                                
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), ex?.Message));
            }
        }
        /// <summary>
        /// Gets variable output from SELDELIN.
        /// </summary>
        /// <param name="isSvar"></param>
        /// <param name="dataType"></param>
        /// <param name="varTypeGroup"></param>
        /// <param name="validationResult"></param>
        /// <param name="functionOutParams"></param>
        /// <param name="res"></param>
        private static void GetVariableOutput(bool isSvar, VarDataType dataType, List<VariableEntry> varTypeGroup, ref ValidationResult validationResult, List<Parameter> functionOutParams, ref SELDELIN_ERROR_CODE_ENUM res)
        {
            try
            {
                // Each case reads one contiguous block from the engine starting at the lowest
                // LocalIndex in the group, or 0 for an empty group, and hands values back by
                // position in LocalIndex order, so the group's indexes are treated as consecutive.
                // The engine is called only while res is success, and an error message is added
                // whenever res is not.
                switch (dataType)
                {
                    case VarDataType.boolean:
                        // For boolean the block also covers the function outputs of that type when
                        // reading non-svar data. Example: LocalIndex 3, 4, 5 and two boolean
                        // outputs give a 5-item read from index 3; the variables get items 0 to 2
                        // and the outputs items 3 and 4.
                        Byte[] Sboolean = new Byte[varTypeGroup.Count() + (isSvar ? 0 : functionOutParams.Count(f => f.Type == VarDataType.boolean))];
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            res = seldelinCopyVarBoolBlock(false, isSvar, varTypeGroup.Count > 0 ? (ushort)varTypeGroup.OrderBy(x => x.LocalIndex).First().LocalIndex : (ushort)0, Sboolean, (ushort)Sboolean.Length);
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            int outvalueIndex = 0;
                            foreach (var item in varTypeGroup.OrderBy(x => x.LocalIndex))
                            {
                                // BitConverter.ToBoolean turns any non-zero byte into true.
                                item.OutputValue = BitConverter.ToBoolean(new byte[] { Sboolean[outvalueIndex] }, 0);
                                outvalueIndex++;
                            }
                            if (functionOutParams.Any(f => f.Type == VarDataType.boolean))
                            {
                                // Function outputs continue from the first slot after the group's
                                // variables, in list order.
                                int sboolen = varTypeGroup.Count();
                                var items = functionOutParams.FindAll(f => f.Type == VarDataType.boolean);
                                foreach (var item in items)
                                {
                                    // The length check stops once the block is used up; with
                                    // isSvar true the array has no extra slots, so outputs of this
                                    // type keep their previous Value.
                                    if (Sboolean != null && Sboolean.Count() > sboolen)
                                    {
                                        item.Value = BitConverter.ToBoolean(new byte[] { Sboolean[sboolen] }, 0);
                                        sboolen++;
                                    }

                                }
                            }

                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }

                        break;
                    case VarDataType.byte_:
                        // Only boolean, dint and time append function outputs; byte and the other
                        // cases read the group alone.
                        Byte[] Sbyte = new Byte[varTypeGroup.Count()];
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            res = seldelinCopyVarByteBlock(false, isSvar, varTypeGroup.Count > 0 ? (ushort)varTypeGroup.OrderBy(x => x.LocalIndex).First().LocalIndex : (ushort)0, Sbyte, (ushort)Sbyte.Length);
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            int outvalueIndex = 0;
                            foreach (var item in varTypeGroup.OrderBy(x => x.LocalIndex))
                            {
                                item.OutputValue = Sbyte[outvalueIndex];
                                outvalueIndex++;
                            }
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }

                        break;
                    case VarDataType.usint:
                        Byte[] Susint = new Byte[varTypeGroup.Count()];
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            res = seldelinCopyVarUsintBlock(false, isSvar, varTypeGroup.Count > 0 ? (ushort)varTypeGroup.OrderBy(x => x.LocalIndex).First().LocalIndex : (ushort)0, Susint, (ushort)Susint.Length);
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            int outvalueIndex = 0;
                            foreach (var item in varTypeGroup.OrderBy(x => x.LocalIndex))
                            {
                                item.OutputValue = Susint[outvalueIndex];
                                outvalueIndex++;
                            }
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }

                        break;
                    case VarDataType.sint:
                        SByte[] Ssint = new SByte[varTypeGroup.Count()];
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            res = seldelinCopyVarSintBlock(false, isSvar, varTypeGroup.Count > 0 ? (ushort)varTypeGroup.OrderBy(x => x.LocalIndex).First().LocalIndex : (ushort)0, Ssint, (ushort)Ssint.Length);
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            int outvalueIndex = 0;
                            foreach (var item in varTypeGroup.OrderBy(x => x.LocalIndex))
                            {
                                item.OutputValue = Ssint[outvalueIndex];
                                outvalueIndex++;
                            }
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }

                        break;

                    case VarDataType.int_:
                        Int16[] Sint = new Int16[varTypeGroup.Count()];
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            res = seldelinCopyVarIntBlock(false, isSvar, varTypeGroup.Count > 0 ? (ushort)varTypeGroup.OrderBy(x => x.LocalIndex).First().LocalIndex : (ushort)0, Sint, (ushort)Sint.Length);
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            int outvalueIndex = 0;
                            foreach (var item in varTypeGroup.OrderBy(x => x.LocalIndex))
                            {
                                item.OutputValue = Sint[outvalueIndex];
                                outvalueIndex++;
                            }
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }
                        break;

                    case VarDataType.dint:
                        // Same layout as boolean: the group's dint values first, then dint
                        // function outputs when isSvar is false.
                        int[] dint = new int[varTypeGroup.Count() + (isSvar ? 0 : functionOutParams.Count(f => f.Type == VarDataType.dint))];
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            res = seldelinCopyVarDintBlock(false, isSvar, varTypeGroup.Count > 0 ? (ushort)varTypeGroup.OrderBy(x => x.LocalIndex).First().LocalIndex : (ushort)0, dint, (ushort)dint.Length);
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            int outvalueIndex = 0;
                            foreach (var item in varTypeGroup.OrderBy(x => x.LocalIndex))
                            {
                                item.OutputValue = dint[outvalueIndex];
                                outvalueIndex++;
                            }
                            if (functionOutParams.Any(f => f.Type == VarDataType.dint))
                            {
                                int sint = varTypeGroup.Count();
                                var items = functionOutParams.FindAll(f => f.Type == VarDataType.dint);
                                foreach (var item in items)
                                {
                                    if (dint != null && dint.Count() > sint)
                                    {
                                        item.Value = dint[sint];
                                        sint++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }
                        break;
                    case VarDataType.word:
                        UInt16[] Sword = new UInt16[varTypeGroup.Count()];
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            res = seldelinCopyVarWordBlock(false, isSvar, varTypeGroup.Count > 0 ? (ushort)varTypeGroup.OrderBy(x => x.LocalIndex).First().LocalIndex : (ushort)0, Sword, (ushort)Sword.Length);
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            int outvalueIndex = 0;
                            foreach (var item in varTypeGroup.OrderBy(x => x.LocalIndex))
                            {
                                item.OutputValue = Sword[outvalueIndex];
                                outvalueIndex++;
                            }
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }

                        break;
                    case VarDataType.uint_:
                        UInt16[] Suint = new UInt16[varTypeGroup.Count()];
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            res = seldelinCopyVarUintBlock(false, isSvar, varTypeGroup.Count > 0 ? (ushort)varTypeGroup.OrderBy(x => x.LocalIndex).First().LocalIndex : (ushort)0, Suint, (ushort)Suint.Length);
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            int outvalueIndex = 0;
                            foreach (var item in varTypeGroup.OrderBy(x => x.LocalIndex))
                            {
                                item.OutputValue = Suint[outvalueIndex];
                                outvalueIndex++;
                            }
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }
                        break;
                    case VarDataType.dword:
                        uint[] Sdword = new uint[varTypeGroup.Count()];
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            res = seldelinCopyVarDwordBlock(false, isSvar, varTypeGroup.Count > 0 ? (ushort)varTypeGroup.OrderBy(x => x.LocalIndex).First().LocalIndex : (ushort)0, Sdword, (ushort)Sdword.Length);
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            int outvalueIndex = 0;
                            foreach (var item in varTypeGroup.OrderBy(x => x.LocalIndex))
                            {
                                item.OutputValue = Sdword[outvalueIndex];
                                outvalueIndex++;
                            }
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }

                        break;
                    case VarDataType.udint:
                        uint[] udint = new uint[varTypeGroup.Count()];
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            res = seldelinCopyVarUdintBlock(false, isSvar, varTypeGroup.Count > 0 ? (ushort)varTypeGroup.OrderBy(x => x.LocalIndex).First().LocalIndex : (ushort)0, udint, (ushort)udint.Length);
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            int outvalueIndex = 0;
                            foreach (var item in varTypeGroup.OrderBy(x => x.LocalIndex))
                            {
                                item.OutputValue = udint[outvalueIndex];
                                outvalueIndex++;
                            }
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }

                        break;
                    case VarDataType.time:
                        // Time reads follow the boolean layout; each raw 32-bit value goes through
                        // GetTime before it is stored.
                        uint[] time =  new uint[varTypeGroup.Count() + (isSvar ? 0 : functionOutParams.Count(f => f.Type == VarDataType.time))];
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            res = seldelinCopyVarTimeBlock(false, isSvar, varTypeGroup.Count > 0 ? (ushort)varTypeGroup.OrderBy(x => x.LocalIndex).First().LocalIndex : (ushort)0, time, (ushort)time.Length);
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            int outvalueIndex = 0;
                            foreach (var item in varTypeGroup.OrderBy(x => x.LocalIndex))
                            {
                                item.OutputValue = Common.SimuGeneralMethods.GetTime(time[outvalueIndex]);
                                outvalueIndex++;
                            }
                            if (functionOutParams.Any(f => f.Type == VarDataType.time))
                            {
                                int stime = varTypeGroup.Count();
                                var items = functionOutParams.FindAll(f => f.Type == VarDataType.time);
                                foreach (var item in items)
                                {
                                    if (time != null && time.Count() > stime)
                                    {
                                        item.Value = Common.SimuGeneralMethods.GetTime(time[stime]);
                                        stime++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }

                        break;

                    // real, string and lreal have no read; their values stay as they are and res
                    // is untouched.
                    case VarDataType.real:
                        break;
                    case VarDataType.string_:
                        break;
                    case VarDataType.lreal:
                        break;
                }
            }
            catch (Exception ex)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), ex?.Message));
            }
        }

        /// <summary>
        /// To set the variable values in seldelin.
        /// </summary>
        /// <param name="set"></param>
        /// <param name="svar"></param>
        /// <param name="index"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static ValidationResult SetVarValue(bool set, bool svar, UInt16 index, string item, VarDataType varDataType)
        {
            SELDELIN_ERROR_CODE_ENUM res;
            ValidationResult validationResult = new ValidationResult
            {
                Isvalid = true,
                ErrorMessages = new List<string>(),
                SimulateLogMessage = new List<string>(),
            };
            // Parse failures (bad format, out of range, or null for the Parse calls) throw and are
            // caught below, so a bad string gives an invalid result, not an exception.
            try
            {
                switch (varDataType)
                {
                    case VarDataType.boolean:
                        // Convert.ToBoolean accepts "True" or "False" in any letter case and
                        // throws otherwise; the value is sent as 1 or 0.
                        Byte Sboolean = (Byte)(Convert.ToBoolean(item) ? 1 : 0);
                        res = seldelinCopyVarBool(set, svar, index, ref Sboolean);
                        if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SET_VAR"), res.ToString()));
                        }
                        break;
                    case VarDataType.byte_:
                        // Byte.Parse throws on a null string, while the Convert calls used for
                        // int_ and the wider types turn a null string into 0.
                        Byte Sbyte = (Byte)Byte.Parse(item);
                        res = seldelinCopyVarByte(set, svar, index, ref Sbyte);
                        if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SET_VAR"), res.ToString()));
                        }
                        break;
                    case VarDataType.usint:
                        Byte Susint = (Byte)Byte.Parse(item);
                        res = seldelinCopyVarUsint(set, svar, index, ref Susint);
                        if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SET_VAR"), res.ToString()));
                        }
                        break;
                    case VarDataType.sint:
                        SByte Ssint = (SByte)SByte.Parse(item);
                        res = seldelinCopyVarSint(set, svar, index, ref Ssint);
                        if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SET_VAR"), res.ToString()));
                        }
                        break;
                    case VarDataType.int_:
                        // Convert.ToInt16 throws OverflowException outside -32768 to 32767, which
                        // ends in the catch.
                        Int16 Sint = Convert.ToInt16(item);
                        res = seldelinCopyVarInt(set, svar, index, ref Sint);
                        if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SET_VAR"), res.ToString()));
                        }
                        break;
                    case VarDataType.dint:
                        Int32 dint = Convert.ToInt32(item);
                        res = seldelinCopyVarDint(set, svar, index, ref dint);
                        if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SET_VAR"), res.ToString()));
                        }
                        break;
                    case VarDataType.word:
                        UInt16 Sword = Convert.ToUInt16(item);
                        res = seldelinCopyVarWord(set, svar, index, ref Sword);
                        if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SET_VAR"), res.ToString()));
                        }
                        break;
                    case VarDataType.uint_:
                        UInt16 uint1 = Convert.ToUInt16(item);
                        res = seldelinCopyVarUint(set, svar, index, ref uint1);
                        if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SET_VAR"), res.ToString()));
                        }
                        break;
                    case VarDataType.dword:
                        UInt32 Sdword = Convert.ToUInt32(item);
                        res = seldelinCopyVarDword(set, svar, index, ref Sdword);
                        if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SET_VAR"), res.ToString()));
                        }
                        break;
                    case VarDataType.udint:
                        UInt32 udint = Convert.ToUInt32(item);
                        res = seldelinCopyVarUdint(set, svar, index, ref udint);
                        if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SET_VAR"), res.ToString()));
                        }
                        break;
                    case VarDataType.time:
                        // time is taken here as a plain unsigned number, with no conversion
                        // through GetTime or OperandHelper.
                        UInt32 time = Convert.ToUInt32(item);
                        res = seldelinCopyVarTime(set, svar, index, ref time);
                        if (res != SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS)
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SET_VAR"), res.ToString()));
                        }
                        break;
                    // real, string and lreal return a valid result without calling the engine.
                    case VarDataType.real:
                        break;
                    case VarDataType.string_:
                        break;
                    case VarDataType.lreal:

                        break;
                }

            }
            catch (Exception ex)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SET_VAR"), ex?.Message));
            }
            return validationResult;
        }
        /// <summary>
        /// To reset the program loaded in seldelin.
        /// </summary>
        public static void ResetProgram()
        {
            // This unloads the current program only. Engine init stays in place, so the next run
            // needs seldelinInitProg but not platform init.
            seldelinResetProg();
        }

        /// <summary>
        /// Simulated time passed to every seldelinRunCycle call and to SetVariableOutput; it starts
        /// at 0, grows by SimuSettings.CycleTime per completed cycle in either run path, and is
        /// shared with GetHighlineRowCalculate. GetSimulatedOutput runs setup steps only while it
        /// is 0.
        /// </summary>
        public static UInt32 cycleTime = 0;
        /// <summary>
        /// Set the variable values to get it by seldelin.
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="varTypeGroup"></param>
        /// <param name="cycleTime"></param>
        /// <param name="validationResult"></param>
        /// <param name="res"></param>
        private static void SetVariableOutput(VarDataType dataType, List<VariableEntry> varTypeGroup, UInt32 cycleTime, ref ValidationResult validationResult, ref SELDELIN_ERROR_CODE_ENUM res)
        {
            // Any exception sets Isvalid false but leaves res untouched, so the caller still runs
            // the cycle with whatever was written before the failure.
            try
            {
                // Both callers skip empty groups, which the udint and time cases rely on when they
                // read varTypeGroup[0].
                int count = varTypeGroup.Count();
                int value = 0;
                // Each case fills an array in group order, stores the sent value in OutputValue so
                // it is shown, and writes the whole array as svar data. Apart from udint and time,
                // the block starts at engine index 0 whatever the LocalIndex values are, so
                // position in the group picks the slot.
                switch (dataType)
                {
                    case VarDataType.boolean:
                        Byte[] Sboolean = new Byte[count];
                        value = 0;
                        foreach (var item in varTypeGroup)
                        {
                            // A null DisplayValue is sent as false; a non-null value must be a
                            // boxed bool or the cast throws InvalidCastException.
                            item.OutputValue = item.DisplayValue ?? false;
                            Sboolean[value] = (Byte)((bool)item.OutputValue ? 1 : 0);
                            value++;
                        }
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            res = seldelinCopyVarBoolBlock(true, true, 0, Sboolean, (ushort)Sboolean.Length);
                        }
                        if (!res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }
                        break;
                    case VarDataType.byte_:
                        Byte[] Sbyte = new Byte[count];
                        value = 0;
                        foreach (var item in varTypeGroup)
                        {
                            // Numbers go through ToString and Parse, so 300 for a byte throws
                            // OverflowException and "abc" throws FormatException; both end in the
                            // catch with nothing written for this type.
                            item.OutputValue = item.DisplayValue ?? 0;
                            Sbyte[value] = (Byte.Parse(item.OutputValue.ToString()));
                            value++;
                        }
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            res = seldelinCopyVarByteBlock(true, true, 0, Sbyte, (ushort)Sbyte.Length);
                        }
                        if (!res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }
                        break;
                    case VarDataType.usint:
                        Byte[] Susint = new Byte[count];
                        value = 0;
                        foreach (var item in varTypeGroup)
                        {
                            item.OutputValue = item.DisplayValue ?? 0;
                            Susint[value] = Byte.Parse(item.OutputValue.ToString());
                            value++;
                        }
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            res = seldelinCopyVarUsintBlock(true, true, 0, Susint, (ushort)Susint.Length);
                        }
                        if (!res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }
                        break;
                    case VarDataType.sint:
                        SByte[] Ssint = new SByte[count];
                        value = 0;
                        foreach (var item in varTypeGroup)
                        {
                            item.OutputValue = item.DisplayValue ?? 0;
                            // SByte.Parse accepts only -128 to 127.
                            Ssint[value] = SByte.Parse(item.OutputValue.ToString());
                            value++;
                        }
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            res = seldelinCopyVarSintBlock(true, true, 0, Ssint, (ushort)Ssint.Length);
                        }
                        if (!res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }
                        break;
                    case VarDataType.int_:
                        Int16[] Sint = new Int16[count];
                        value = 0;
                        foreach (var item in varTypeGroup)
                        {
                            item.OutputValue = item.DisplayValue ?? 0;
                            Sint[value] = Int16.Parse(item.OutputValue.ToString());
                            value++;
                        }
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            res = seldelinCopyVarIntBlock(true, true, 0, Sint, (ushort)Sint.Length);
                        }
                        if (!res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }
                        break;
                    case VarDataType.dint:
                        Int32[] dint = new Int32[count];
                        value = 0;
                        foreach (var item in varTypeGroup)
                        {
                            item.OutputValue = item.DisplayValue ?? 0;
                            dint[value] = Int32.Parse(item.OutputValue.ToString());
                            value++;
                        }
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            res = seldelinCopyVarDintBlock(true, true, 0, dint, (ushort)dint.Length);
                        }
                        if (!res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }
                        break;
                    case VarDataType.word:
                        UInt16[] Sword = new UInt16[count];
                        value = 0;
                        foreach (var item in varTypeGroup)
                        {
                            item.OutputValue = item.DisplayValue ?? 0;
                            Sword[value] = UInt16.Parse(item.OutputValue.ToString());
                            value++;
                        }
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            res = seldelinCopyVarWordBlock(true, true, 0, Sword, (ushort)Sword.Length);
                        }
                        if (!res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }
                        break;
                    case VarDataType.uint_:
                        UInt16[] uint_ = new UInt16[count];
                        value = 0;
                        foreach (var item in varTypeGroup)
                        {
                            item.OutputValue = item.DisplayValue ?? 0;
                            uint_[value] = UInt16.Parse(item.OutputValue.ToString());
                            value++;
                        }
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            res = seldelinCopyVarUintBlock(true, true, 0, uint_, (ushort)uint_.Length);
                        }
                        if (!res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }
                        break;
                    case VarDataType.dword:
                        UInt32[] Sdword = new UInt32[count];
                        value = 0;
                        foreach (var item in varTypeGroup)
                        {
                            item.OutputValue = item.DisplayValue ?? 0;
                            Sdword[value] = UInt32.Parse(item.OutputValue.ToString());
                            value++;
                        }
                        if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            res = seldelinCopyVarDwordBlock(true, true, 0, Sdword, (ushort)Sdword.Length);
                        }
                        if (!res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                        {
                            validationResult.Isvalid = false;
                            validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                        }
                        break;
                    case VarDataType.udint:
                        // The entry at LocalIndex 0 is kept out of the block, so count drops by
                        // one when it is first; the group arrives ordered by LocalIndex, so index
                        // 0 can only be first.
                        count = varTypeGroup[0].LocalIndex == 0 ? count - 1 : count;
                        //set the time always as first value.
                        if (varTypeGroup[0].LocalIndex == 0 && Common.SimuGeneralMethods.SimuSettings.CycleTime>0)
                        {
                            // The index-0 entry shows a cycle counter: Value if set, else
                            // cycleTime divided by CycleTime, plus 1. Example: cycleTime 300 and
                            // CycleTime 100 give 3 + 1 = 4, and Value 7 gives 8. The CycleTime > 0
                            // test avoids an integer division by zero; this value is only shown,
                            // not written to the engine.
                            varTypeGroup[0].OutputValue = Convert.ToInt32(varTypeGroup[0].Value ?? (cycleTime / Common.SimuGeneralMethods.SimuSettings.CycleTime)) + 1;
                        }
                        // With only the index-0 entry, count is 0 and nothing is sent.
                        if (count > 0)
                        {
                            UInt32[] udint = new UInt32[count];
                            value = 0;
                            foreach (var item in varTypeGroup)
                            {
                                if (item.LocalIndex != 0)
                                {
                                    item.OutputValue = item.DisplayValue ?? 0;
                                    udint[value] = UInt32.Parse(item.OutputValue.ToString());
                                    value++;
                                }
                            }
                            
                            if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            {
                                // The start index is 1 when the index-0 entry was left out, else
                                // 0. Example: LocalIndex 0, 1, 2 give count 2, so two values go to
                                // slots 1 and 2.
                                res = seldelinCopyVarUdintBlock(true, true, (ushort)(varTypeGroup.Count == count ? 0 : 1), udint, (ushort)udint.Length);
                            }
                            if (!res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            {
                                validationResult.Isvalid = false;
                                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                            }
                        }
                        break;
                    case VarDataType.time:
                        count = varTypeGroup[0].LocalIndex == 0 ? count - 1 : count;
                        if (varTypeGroup[0].LocalIndex == 0)
                        {
                            // For time the index-0 entry shows Value, or the current cycleTime,
                            // with no offset; as with udint it is not written to the engine.
                            varTypeGroup[0].OutputValue = varTypeGroup[0].Value ?? cycleTime;
                        }
                        if (count > 0)
                        {
                            UInt32[] time = new UInt32[count];
                            value = 0;
                            foreach (var item in varTypeGroup)
                            {
                                if (item.LocalIndex != 0)
                                {
                                    item.OutputValue = item.DisplayValue ?? 0;
                                    // Each value goes through OperandHelper.SetValue for the
                                    // item's type before it is parsed as an unsigned 32-bit
                                    // number.
                                    time[value] = UInt32.Parse(Operands.OperandHelper.SetValue(item.Type, item.OutputValue).ToString());
                                    value++;
                                }
                            }
                            
                            if (res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            {
                                // Same start-index rule as udint: slot 1 when the index-0 entry
                                // was left out, else slot 0.
                                res = seldelinCopyVarTimeBlock(true, true, (ushort)(varTypeGroup.Count == count ? 0 : 1), time, (ushort)time.Length);
                            }
                            if (!res.Equals(SELDELIN_ERROR_CODE_ENUM.SELDELIN_SUCCESS))
                            {
                                validationResult.Isvalid = false;
                                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), res.ToString()));
                            }
                        }
                        break;
                    // real and lreal have no write, and string_ matches no case, so none of them
                    // reach the engine.
                    case VarDataType.real:
                        break;
                    case VarDataType.lreal:
                        break;
                }

            }
            catch (Exception ex)
            {
                validationResult.Isvalid = false;
                validationResult.ErrorMessages.Add(string.Format(mResourceManager.GetString("ERROR_SIMULATE"), ex?.Message));
            }
        }
        /// <summary>
        /// Gets the current high line based on the instruction executing currently.
        /// </summary>
        /// <param name="seldelinReturnIndex">index from Seldelin.</param>
        /// <param name="currentIndex">index from sim.</param>
        /// <returns></returns>
        private static int GetHighlineRowCalculate(int seldelinReturnIndex, int currentIndex)
        {
            // Step index 0 maps straight to row 0 without looking at instructions or stepping.
            if (seldelinReturnIndex == 0)
            {
                return 0;
            }
            int lineNumber = 0;
            // Program key 1 matches the progId passed to seldelinInitProg.
            var inst = Common.SimuGeneralMethods.SimuPrograms[1].Instructions;
            // Works on a copy of program 1's instruction list, indexed by engine step index; a
            // step index at or past the list size throws ArgumentOutOfRangeException, which this
            // method does not catch.
            var tempInst = new List<Common.SimuResource.Instructions>(Common.SimuGeneralMethods.SimuPrograms[1].Instructions);
            // currentIndex is used only as a gate: a negative value skips the search and returns
            // 0.
            if (inst != null && inst.Count > 0 && currentIndex >= 0)
            {
                // The row of the instruction the engine will run next is the starting row.
                var inst1 = tempInst.Select(e => e).ToList()[seldelinReturnIndex];
                if (inst1 != null)
                {
                    lineNumber = inst1.rowNumber;
                }
                if (tempInst != null && tempInst.Count > 0)
                {
                    // Steps the engine one step at a time, at most as many times as there are
                    // instructions on that row, and returns the first row that differs. Example:
                    // instructions 4, 5 and 6 on row 10 and 7 on row 12, starting at index 4: the
                    // steps give 5 (row 10), 6 (row 10), then 7 (row 12), so 12 is returned after
                    // three steps.
                    for (var i = 0; i < tempInst.Where(e => e.rowNumber == lineNumber).Count(); i++)
                    {

                        // These are real engine steps at the current cycleTime; they move ind and
                        // the program state, and the loop goes by ind alone, not by the return
                        // code.
                        seldelinRunCycle(cycleTime, 1, ref ind);

                        int nextline = 0;
                        var inst2 = tempInst.Select(e => e).ToList()[ind];
                        if (inst2 != null)
                        {
                            nextline = inst2.rowNumber;
                        }
                        if (lineNumber != nextline)
                        {
                            return nextline;
                        }
                    }
                }


            }

            // If every step stays on the starting row, that row is returned.
            return lineNumber;
        }
        /// <summary>
        /// This is the shared next-step index written by every seldelinRunCycle call. It carries over
        /// between calls, so single stepping continues from where the engine stopped.
        /// </summary>
        private static UInt16 ind = 0;
    }
}
