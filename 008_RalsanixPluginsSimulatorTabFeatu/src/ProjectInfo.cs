using System.Collections.Generic;
using Ralsanix.Common.SimuResource;
using Ralsanix.Interfaces;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Project description written by the New Project window.
    /// </summary>
    public class ProjectInfo
    {
        public ProjectHeaderData ProjectHeader { get; set; }
        public List<VariableEntry> Variables { get; set; }
        public Settings SimuSettings { get; set; }
        public SignalConfig SignalConfiguration { get; set; }
        /// <summary>
        /// Per project; not the static ErrSimCommon.ErrSimCommonInstance, which ResetErrSim
        /// replaces.
        /// </summary>
        public ErrSim.ErrSimCommon ErrSimCommonInstance { get; set; }
        public SettingsDetails Settings { get; set; }
        public List<CalibrationVar> CalibrationData { get; set; }
        public string Version { get; set; }
    }

    public class SignalConfig
    {
        public string Active { get; set; }
        public string DebugLog { get; set; }
        public string Hold { get; set; }
        public string Safe { get; set; }
    }

    public class SettingsDetails
    {
        public string Active { get; set; }
        public string DebugLog { get; set; }
        public string Hold { get; set; }
        public string Safe { get; set; }
    }

    public class CalibrationVar
    {
    }
}

namespace Ralsanix.Plugins.SimulatorTabFeature.ErrSim
{
    /// <summary>
    /// Error simulation state of a project; a new project starts from a reset one.
    /// </summary>
    public class ErrSimCommon
    {
        public static ErrSimCommon ErrSimCommonInstance { get; private set; } = new ErrSimCommon();

        public static void ResetErrSim()
        {
            // Replaces the instance rather than clearing it, so anything that kept the earlier
            // instance keeps its old state.
            ErrSimCommonInstance = new ErrSimCommon();
        }
    }
}
