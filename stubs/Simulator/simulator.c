/*
 * Stand-in for the native SELDELIN simulator engine Simulator.dll, which is not available.
 * It exports the cdecl entry points that 010_RalsanixValidator/src/Simulate.cs calls and
 * keeps the state the calls pass in and out: the platform limits and log callbacks given to
 * seldelinInit, a copy of the program image given to seldelinInitProg, the simulated time and
 * step index of seldelinRunCycle, and the user and system variables written and read through
 * seldelinCopyVar*. It does not execute the program's instructions, so variable values change
 * only when the caller writes them.
 * Build: gcc -shared -fPIC -O2 -o stubs/Simulator/Simulator.dll.so stubs/Simulator/simulator.c
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Result codes, numbered as SELDELIN_ERROR_CODE_ENUM in Simulate.cs. */
enum {
    SELDELIN_SUCCESS = 0,
    SELDELIN_ERR_INVALID_INDEX = 2,
    SELDELIN_ERR_NULL_PARAM = 3,
    SELDELIN_ERR_INVALID_CONFIG_RECORD_SIZE = 18,
    SELDELIN_ERR_CONFIG_NOT_LOADED = 34
};

typedef struct {
    uint32_t param[10];
    uint8_t numParams;
} SeldelinLogParams;

typedef void (*SeldelinLogFn)(uint32_t id, uint16_t line, SeldelinLogParams *logParam, const char *str, int32_t fConst);
typedef void (*SeldelinLockFn)(void);

typedef struct {
    SeldelinLogFn infoLog, warnLog, errLog, dbgLog;
    SeldelinLockFn lock, unlock;
} SeldelinCallbackFunctions;

/* Same fields and order as Simulate.SeldelinPlatformParams; per-type limits in the order bool,
 * byte, usint, sint, word, uint, int, dword, udint, dint, time. */
typedef struct {
    uint32_t maxFdrSize;
    uint16_t maxNestedIfLevels, maxProgMainSteps, maxProgSetupSteps, maxFbInstancesPerType;
    uint16_t maxUvars[11], maxSvarIn[11], maxSvarOut[11];
} SeldelinPlatformParams;

#define NUM_VARS 65536

static SeldelinPlatformParams platform;
static SeldelinCallbackFunctions callbacks;
static int initialised;
static uint8_t *program;
static uint32_t programSize;
static uint32_t cycleTime;

static void info(const char *text)
{
    SeldelinLogParams params = { {0}, 0 };
    if (callbacks.infoLog)
        callbacks.infoLog(0, __LINE__, &params, text, 1);
}

int32_t seldelinInit(SeldelinPlatformParams *pPlatformParams, SeldelinCallbackFunctions *pCallbacks)
{
    if (!pPlatformParams || !pCallbacks)
        return SELDELIN_ERR_NULL_PARAM;
    platform = *pPlatformParams;
    callbacks = *pCallbacks;
    initialised = 1;
    info("Simulator stand-in initialised");
    return SELDELIN_SUCCESS;
}

void seldelinResetProg(void)
{
    free(program);
    program = NULL;
    programSize = 0;
}

int32_t seldelinInitProg(const uint8_t *pCfgRec, uint32_t cfgRecSize, uint8_t progId, int32_t fSeq, uint8_t media)
{
    char text[96];
    (void)fSeq; (void)media;
    if (!pCfgRec)
        return SELDELIN_ERR_NULL_PARAM;
    if (cfgRecSize == 0 || (initialised && platform.maxFdrSize && cfgRecSize > platform.maxFdrSize))
        return SELDELIN_ERR_INVALID_CONFIG_RECORD_SIZE;
    seldelinResetProg();
    program = malloc(cfgRecSize);
    memcpy(program, pCfgRec, cfgRecSize);
    programSize = cfgRecSize;
    snprintf(text, sizeof text, "Program %u loaded, %u bytes", progId, cfgRecSize);
    info(text);
    return SELDELIN_SUCCESS;
}

int32_t seldelinRunCycle(uint32_t time, uint16_t numSteps, uint16_t *pNextStepIdx)
{
    (void)numSteps;
    if (!pNextStepIdx)
        return SELDELIN_ERR_NULL_PARAM;
    if (!program)
        return SELDELIN_ERR_CONFIG_NOT_LOADED;
    cycleTime = time;
    /* Without executing instructions every cycle or step ends back at the first step. */
    *pNextStepIdx = 0;
    return SELDELIN_SUCCESS;
}

/* One store per type for user variables (fSvar 0) and system variables (fSvar 1). */
#define VAR_TYPE(Name, T) \
    static T vars##Name[2][NUM_VARS]; \
    int32_t seldelinCopyVar##Name##Block(int32_t fSet, int32_t fSvar, uint16_t index, T *pBlock, uint16_t numItems) \
    { \
        T *var = &vars##Name[fSvar ? 1 : 0][index]; \
        if (!pBlock) \
            return SELDELIN_ERR_NULL_PARAM; \
        if ((uint32_t)index + numItems > NUM_VARS) \
            return SELDELIN_ERR_INVALID_INDEX; \
        if (fSet) \
            memcpy(var, pBlock, numItems * sizeof(T)); \
        else \
            memcpy(pBlock, var, numItems * sizeof(T)); \
        return SELDELIN_SUCCESS; \
    } \
    int32_t seldelinCopyVar##Name(int32_t fSet, int32_t fSvar, uint16_t index, T *pItem) \
    { \
        return seldelinCopyVar##Name##Block(fSet, fSvar, index, pItem, 1); \
    }

VAR_TYPE(Bool, uint8_t)
VAR_TYPE(Byte, uint8_t)
VAR_TYPE(Usint, uint8_t)
VAR_TYPE(Sint, int8_t)
VAR_TYPE(Word, uint16_t)
VAR_TYPE(Uint, uint16_t)
VAR_TYPE(Int, int16_t)
VAR_TYPE(Dword, uint32_t)
VAR_TYPE(Udint, uint32_t)
VAR_TYPE(Dint, int32_t)
VAR_TYPE(Time, uint32_t)

void seldelinReset(void)
{
    seldelinResetProg();
    memset(&platform, 0, sizeof platform);
    memset(&callbacks, 0, sizeof callbacks);
    initialised = 0;
    cycleTime = 0;
#define CLEAR(Name) memset(vars##Name, 0, sizeof vars##Name);
    CLEAR(Bool) CLEAR(Byte) CLEAR(Usint) CLEAR(Sint) CLEAR(Word) CLEAR(Uint)
    CLEAR(Int) CLEAR(Dword) CLEAR(Udint) CLEAR(Dint) CLEAR(Time)
}
