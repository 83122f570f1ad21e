using Ralsanix.PluginLoader;
using System;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Ralsanix.Plugins.LoggerTabFeature
{
    /// <summary>
    /// Supplies the caption and icon for the ribbon group that hosts this feature.
    /// </summary>
    public class LoggerGroupHeader : IGroupHeader
    {
        #region Members
        private readonly ResourceManager mResourceManager;
        #endregion Members

        #region Constructors
        public LoggerGroupHeader()
        {
            mResourceManager = new ResourceManager("Ralsanix.Plugins.LoggerTabFeature.Resources.LoggerResource",
                                                                                    Assembly.GetExecutingAssembly());
        }
        #endregion Constructors

        #region Properties
        public string GroupHeaderName
        {
            get
            {
                var str = mResourceManager.GetString("GROUP_BUTTON");
                return (!String.IsNullOrEmpty(str)) ? str : "Logger";
            }
        }

        public BitmapImage ImagePath
        {
            get
            {
                return Application.Current.FindResource("ButtonDefaultLogo") as BitmapImage;
            }
        }
        #endregion Properties
    }
}
