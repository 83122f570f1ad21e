using System;
using Ralsanix.PluginLoader;

namespace Ralsanix.UI.Model
{
    /// <summary>
    /// Event Args for new group header button visual element ( top ribboon of ct app manager)
    /// </summary>
    public class NewButtonGroupEventArgs : EventArgs
    {
        /// <summary>
        /// Device's ribbon group property
        /// </summary>
        public IGroupHeader Header { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="header">Device's ribbon group property</param>
        public NewButtonGroupEventArgs(IGroupHeader header)
        {
            // The header is kept by reference and not null-checked. Its name and image are read
            // later from that same object.
            Header = header;
        }
        
    }
}
