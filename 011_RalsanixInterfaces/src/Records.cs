using System.Collections.Generic;

namespace Ralsanix.Interfaces
{
    /// <summary>
    /// A simulator variable (system input/output, user variable, function block instance).
    /// </summary>
    public class VariableEntry
    {
        public string Source { get; set; }
        public string Tag { get; set; }
        public string Scope { get; set; }
        public string Comment { get; set; }
        public string FunctionBlock { get; set; }
        public VarClass Class { get; set; }
        public VarDataType Type { get; set; }
        public object Value { get; set; }
        public object DisplayValue { get; set; }
        public object OutputValue { get; set; }
        public int LocalIndex { get; set; }
        public SvarAccessType UserAccess { get; set; }
        public SvarAccessType UVarAccess { get; set; }
        public bool IsInitialized { get; set; }
    }

    /// <summary>
    /// Input or output parameter of a function block.
    /// </summary>
    public class Parameter
    {
        public string Name { get; set; }
        public VarDataType Type { get; set; }
        public VarDataType DataType { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// Data type known to the simulator engine; Size in bits.
    /// </summary>
    public class DataTypeModel
    {
        public ushort Id { get; set; }
        public ushort Size { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public VarDataType DataType { get; set; }
    }

    /// <summary>
    /// Operator known to the simulator; Id is the catalogue id, OpeartorId the engine operator code.
    /// </summary>
    public class OperatorModel
    {
        public ushort Id { get; set; }
        public ushort OpeartorId { get; set; }
        public string Name { get; set; }
        public OperatorType OperatorType { get; set; }
        public short PrecedenceOrder { get; set; }
    }

    /// <summary>
    /// Function block known to the simulator.
    /// </summary>
    public class FunctionBlockModel
    {
        public ushort Id { get; set; }
        public string Name { get; set; }
        public string Instance { get; set; }
        public List<Parameter> InputParam { get; set; }
        public List<Parameter> OutputParam { get; set; }
        public VarDataType Type { get; set; }
        public bool InstanceVariable { get; set; }
    }

    /// <summary>
    /// Header of a simulator project.
    /// </summary>
    public class ProjectHeaderData
    {
        public int ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string ProjVersion { get; set; }
        public string FwVersion { get; set; }
        public string DeviceType { get; set; }
        public string SvarFilePath { get; set; }
        public string SeldelinVersion { get; set; }
        public string CRC { get; set; }
    }

    /// <summary>
    /// Number of variables allowed per data type.
    /// </summary>
    public class VarLimits
    {
        public ushort MaxBool { get; set; }
        public ushort MaxByte { get; set; }
        public ushort MaxUsint { get; set; }
        public ushort MaxSint { get; set; }
        public ushort MaxWord { get; set; }
        public ushort MaxUint { get; set; }
        public ushort MaxInt { get; set; }
        public ushort MaxDword { get; set; }
        public ushort MaxUdint { get; set; }
        public ushort MaxDint { get; set; }
        public ushort MaxTime { get; set; }
    }

    /// <summary>
    /// Limits of the SELDELIN engine on the target platform.
    /// </summary>
    public class SeldelinPlatformParameters
    {
        public uint MaxFdrSize { get; set; }
        public ushort MaxNestedIfLevels { get; set; }
        public ushort MaxProgMainSteps { get; set; }
        public ushort MaxProgSetupSteps { get; set; }
        public ushort MaxFbInstancesPerType { get; set; }
        public VarLimits MaxSvarIn { get; set; } = new VarLimits();
        public VarLimits MaxSvarOut { get; set; } = new VarLimits();
        public VarLimits MaxUvars { get; set; } = new VarLimits();
    }

    /// <summary>
    /// A SELDELIN program image as stored on the device.
    /// </summary>
    public class SeldelinProgram
    {
        public ushort ProgId { get; set; }
        public string ProgName { get; set; }
        public string ProgramCrc { get; set; }
        public string HexData { get; set; }
    }

    /// <summary>
    /// Boot table read from a device.
    /// </summary>
    public class BootTable
    {
        public string PartNo { get; set; }
        public string AppVersion { get; set; }
    }

    /// <summary>
    /// Part numbers, versions and serial numbers of the connected device.
    /// </summary>
    public class DeviceInformations
    {
        public string DeviceSerial { get; set; }
        public string MasterPartNo { get; set; }
        public string SlavePartNo { get; set; }
        public string RadioPartNo { get; set; }
        public string RadioVersion { get; set; }
        public string RadioSerial { get; set; }
    }

    /// <summary>
    /// Logger memory statistics.
    /// </summary>
    public class LoggerData
    {
        public int TotalSize { get; set; }
        public int UsedSize { get; set; }
        public int FreeSize { get; set; }
        public bool IsBytes { get; set; }
        public bool IsNewFw { get; set; }
        public bool IsSdCard { get; set; }
        public bool IsUpdate { get; set; }
    }

    /// <summary>
    /// A record of the standard / IR log.
    /// </summary>
    public class LoggerEntry
    {
        public string UtcTime { get; set; }
        public string LoggerType { get; set; }
        public string LoggerSubType { get; set; }
        public string Status { get; set; }
        public int PayloadType { get; set; }
        public string ErrorCode { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A record of the MCU log.
    /// </summary>
    public class McuLoggerEntry
    {
        public string RecordId { get; set; }
        public string SequenceId { get; set; }
        public string Timestamp { get; set; }
        public string Type { get; set; }
        public string Level { get; set; }
        public string MessageId { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A switch counter of the totalizer.
    /// </summary>
    public class TotalizerData
    {
        public string SwitchNo { get; set; }
        public string CounterValue { get; set; }
    }
}
