using System.Collections.Generic;
using Ralsanix.Interfaces;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// One variable of an encrypted system or user variable file.
    /// </summary>
    public class UsrVariable
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Class { get; set; }
        public string UserAccess { get; set; }
    }

    /// <summary>
    /// Content of a system variable file: the device it belongs to and its variables.
    /// </summary>
    public class SysVariableJson
    {
        public string DeviceType { get; set; }
        public string FwVersion { get; set; }
        public string FileVersion { get; set; }
        public string SeldelinVersion { get; set; }
        public SeldelinPlatformParameters PlatformParams { get; set; }
        public List<UsrVariable> SysVar { get; set; }
    }

    /// <summary>
    /// Content of a user variable file, written by the Variables window.
    /// </summary>
    public class UsrVariableJson
    {
        public string DeviceType { get; set; }
        public string FwVersion { get; set; }
        public string FileVersion { get; set; }
        public string SeldelinVersion { get; set; }
        public SeldelinPlatformParameters PlatformParams { get; set; }
        public List<UsrVariable> UsrVar { get; set; }
    }
}
