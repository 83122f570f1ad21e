/*
 * Supplies the plugin loader with the simulator group's display name and icon. The name comes from
 * the embedded SimulatorResource strings under GROUP_BUTTON, falling back to "Simulator" when that
 * string is missing or empty. The icon is the "Simulator" application resource; if that lookup
 * throws, the "ButtonDefaultLogo" resource is used instead.
 */
using Ralsanix.PluginLoader;
using System;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Simulator feature header
    /// </summary>
    public class SimulatorGroupHeader : IGroupHeader
    {
        private readonly ResourceManager mResourceManager;
        public SimulatorGroupHeader()
        {
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
        }

        public string GroupHeaderName
        {
            get
            {
                if (mResourceManager != null)
                {
                    string name = mResourceManager.GetString("GROUP_BUTTON");
                    return string.IsNullOrEmpty(name) ? "Simulator" : name;
                }
                return "Simulator";
            }
        }

        public BitmapImage ImagePath
        {
            get
            {
                try
                {
                    // FindResource throws when the key is absent, which triggers the fallback. A
                    // resource of a different type instead yields null through the as cast, and
                    // the fallback is not used.
                    return Application.Current.FindResource("Simulator") as BitmapImage;
                }
                catch (Exception)
                {
                    return Application.Current.FindResource("ButtonDefaultLogo") as BitmapImage;
                }

            }
        }

    }
}
