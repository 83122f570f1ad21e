using System;
using System.Windows.Controls;
using Ralsanix.PluginLoader;

namespace Ralsanix.UI.Model
{
    /// <summary>
    /// Event args for new tab item visual elemnet ( left side of ct app manager)
    /// </summary>
    public class NewTabItemFeatureEventArgs : EventArgs
    {
        /// <summary>
        /// Feature's TabItem property
        /// </summary>
        public TabItem TabItem { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tabItem">Feature's TabItem property</param>
        public NewTabItemFeatureEventArgs(TabItem tabItem)
        {
            // The TabItem is kept by reference and not null-checked, so handlers get the caller's
            // element itself.
            TabItem = tabItem;
        }
    }
}
