/*
 * Abstract base for CANopen PDOs that adds event-timer and cross-check settings to a data object.
 * Its Name hides the inherited Name and uses its own backing field, so code typed as CO_DataObject
 * sees a separate value.
 */
namespace Ralsanix.Common.SimuResource.CANOpen
{
    using Ralsanix.Common.Infrastructure;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    public abstract class PDO : CO_DataObject
    {
        private string mName { get; set; }
        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                if (value == mName) return;
                mName = value;
                NotifyPropertyChange("Name");
                UpdateDisplayName();
            }
        }
        public string EventTimer { get; set; }
        public bool DualChannelCrossCheck { get; set; }
        public bool EventTimerChecked { get; set; }
    }
}
