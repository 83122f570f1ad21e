using System.Windows.Media.Imaging;

namespace Ralsanix.PluginLoader
{
    /// <summary>
    /// A button group of the main window's ribbon.
    /// </summary>
    public interface IGroupHeader
    {
        string GroupHeaderName { get; }

        BitmapImage ImagePath { get; }
    }
}
