/*
 * Supplies the device group's ribbon header: a display name read from a resource set named by an
 * app setting, with "Device" as the fallback, and a logo taken from the application's resources,
 * with a fallback logo.
 */
using System.Configuration;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;
using Ralsanix.PluginLoader;

namespace Ralsanix.UI.Model
{
    public class DeviceGroupHeader : IGroupHeader
    {
        private readonly ResourceManager mResourceManager;
        public DeviceGroupHeader()
        {
            mResourceManager = new ResourceManager(ConfigurationManager.AppSettings["ApplicationResourceFileName"], Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// To get the Device Group Header Name.
        /// </summary>
        public string GroupHeaderName
        {
            get
            {
                if (mResourceManager!=null)
                {
                    // GetString returns null for a missing key, so both null and empty fall
                    // through to "Device".
                    var header = mResourceManager.GetString("GROUP_BUTTON");
                    if (!string.IsNullOrEmpty(header))
                    {
                        return header;
                    }

                    return "Device";
                }

                return "Device";
            }
        }

        /// <summary>
        /// To get the Bitmap image of the Device Group Header.
        /// </summary>
        public BitmapImage ImagePath
        {
            get
            {
                try
                {
                    
                    // FindResource throws when the key is absent, which sends control to the
                    // fallback logo; a resource that exists but isn't a BitmapImage yields null
                    // instead.
                    return Application.Current.FindResource("DeviceConfigLogo") as BitmapImage;
                }
                catch
                {
                    return Application.Current.FindResource("ButtonDefaultLogo") as BitmapImage;
                }
            }

        }
    }
}
