/*
 * Contract for an observer that receives event-handler-shaped callbacks (sender, args) for new
 * button, tab item and button group features, device information updates, device removals and
 * logged results.
 */
namespace Ralsanix.UI.Controller
{
    public interface IRalsanixObserver
    {
        void AddButtonFeature(object sender, Model.NewButtonFeatureEventArgs args);
        void AddTabItemFeature(object sender, Model.NewTabItemFeatureEventArgs args);
        void AddButtonGroup(object sender, Model.NewButtonGroupEventArgs args);
        void DeviceInformationsUpdate(object sender, Device.RalsanixDeviceEventArgs ralsanixDeviceEventArgs);
        void RemoveDeviceUpdation(object sender, Device.RalsanixDeviceEventArgs ralsanixDeviceEventArgs);
        void ResultUpdate(object sender, Model.LogEventArgs logEventArgs);
    }
}
