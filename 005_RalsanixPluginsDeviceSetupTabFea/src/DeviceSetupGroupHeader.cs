/*
 * Supplies the caption and image for the device setup group header. The caption is read from the
 * assembly's DeviceSetupResource resources and the image from application-level resources. Both
 * properties look their value up again on every read and fall back to fixed defaults when a lookup
 * yields nothing or throws.
 */
using Ralsanix.PluginLoader;
using System;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Ralsanix.Plugins.DeviceSetupTabFeature
{
    public class DeviceSetupGroupHeader : IGroupHeader
    {
        #region Members
        private readonly ResourceManager mResourceManager;
        #endregion Members

        #region Constructors
        public DeviceSetupGroupHeader()
        {
            // Reads from the resource set embedded in this plugin's own assembly, not the host's.
            mResourceManager = new ResourceManager("Ralsanix.Plugins.DeviceSetupTabFeature.Resources.DeviceSetupResource",
                                                                                    Assembly.GetExecutingAssembly());
        }
        #endregion Constructors

        #region Properties
        public string GroupHeaderName
        {
            get
            {
                if (mResourceManager != null)
                {
                    var str = mResourceManager.GetString("GROUP_BUTTON");
                    // A missing or empty "GROUP_BUTTON" entry shows the literal "Device Setup"
                    // instead of a blank caption.
                    return (!String.IsNullOrEmpty(str)) ? str : "Device Setup";
                }
                return "Device Setup";
            }
        }

        public BitmapImage ImagePath
        {
            get
            {
                try
                {
                    // FindResource throws when the key is not found, so the catch looks up
                    // "ButtonDefaultLogo" instead. The as cast yields null if the resource is not
                    // a BitmapImage.
                    return Application.Current.FindResource("DeviceSetup") as BitmapImage;
                }
                catch
                {
                    return Application.Current.FindResource("ButtonDefaultLogo") as BitmapImage;
                }
            }
        }
        #endregion Properties
    }
}
