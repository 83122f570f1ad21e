using System.Windows.Controls;

namespace Ralsanix.PluginLoader
{
    /// <summary>
    /// Extends IFeature, so every tab feature must also implement CanProcess.
    /// </summary>
    public interface ITabItemFeature : IFeature
    {
        TabItem TabFeatureItem { get; }

        void SelectedDeviceChanged();
    }
}
