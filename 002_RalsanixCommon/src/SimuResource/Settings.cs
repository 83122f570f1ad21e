/*
 * Holds simulation settings, with defaults of 20 for cycle time and 1000 for cycle sleep time,
 * plus a log-window flag.
 */
using Newtonsoft.Json;
using System.Windows;

namespace Ralsanix.Common.SimuResource
{
    public class Settings
    {
        public uint CycleTime { get; set; } = 20;
        public uint CycleSleepTime { get; set; } = 1000;

        #region シミュレート表示
        public bool ShowSimulateLogWindow { get; set; }
        #endregion

        public Settings()
        {

        }
    }
}
