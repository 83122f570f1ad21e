/*
 * Holds a titled CANOpen page and a visibility flag whose setter raises a change notification
 * through the base entity.
 */
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource.CANOpen;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public class CommunicationService : BaseEntity
    {
        private bool mIsVisible;


        public string Title { get; set; }
        public ICANOpenPage ContentPage { get; set; }
        public bool IsVisible
        {
            get { return mIsVisible; }
            set
            {
                // Skipping an equal value means no notification is raised when nothing changed.
                if (value == mIsVisible)
                {
                    return;
                }

                mIsVisible = value;
                NotifyPropertyChange("IsVisible");
            }
        }
    }
}
