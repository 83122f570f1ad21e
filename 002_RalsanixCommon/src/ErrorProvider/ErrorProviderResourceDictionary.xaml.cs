/*
 * Code-behind for a XAML resource dictionary; its constructor loads the markup's resources through
 * InitializeComponent.
 */
using System.Windows;

namespace Ralsanix.Common.ErrorProvider
{
    /// <summary>
    /// Interaction logic for ErrorProviderResourceDictionary.xaml
    /// </summary>
    public partial class ErrorProviderResourceDictionary : ResourceDictionary
    {
        public ErrorProviderResourceDictionary()
        {
            InitializeComponent();
        }
    }
}
