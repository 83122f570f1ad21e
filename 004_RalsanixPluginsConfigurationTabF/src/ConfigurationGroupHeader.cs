/*
 * Supplies the label and icon for the Configuration group header, using an embedded resource table
 * for the label and application-level resources for the image. Each getter falls back to a default
 * when the preferred value is not available.
 */
using System.Resources;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

using Ralsanix.PluginLoader;
namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public class ConfigurationGroupHeader : IGroupHeader
    {
        private readonly ResourceManager mResourceManager;
        public ConfigurationGroupHeader()
        {
            this.mResourceManager = new ResourceManager(
                    "Ralsanix.Plugins.ConfigurationTabFeature.Resources.ConfigurationResource",
                    Assembly.GetExecutingAssembly());
        }

        public string GroupHeaderName
        {
            get
            {
                if (mResourceManager != null)
                {
                    // A missing key makes GetString return null, and an empty entry is treated the
                    // same way, so both fall back to the literal "Configuration".
                    string strGroupButtonName = this.mResourceManager.GetString("GROUP_BUTTON");

                    if (!string.IsNullOrEmpty(strGroupButtonName))
                    {
                        return strGroupButtonName;
                    }
                    else return "Configuration";
                }
                else return "Configuration";
            }
        }

        public BitmapImage ImagePath
        {
            get
            {
                try
                {
                    // FindResource throws when the key is absent, which sends control to the
                    // default logo. A resource that exists but is not a BitmapImage yields null
                    // without reaching the fallback.
                    return Application.Current.
                 FindResource("Configuration") as BitmapImage;
                }
                catch
                {
                    return Application.Current.
                    FindResource("ButtonDefaultLogo") as BitmapImage;
                }
            }
        }
    }
}
