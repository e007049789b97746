/*
 * Code-behind for a wizard page view that only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bundle.UI
{
    public partial class InstallSettingsPage : UserControl
    {
        public InstallSettingsPage()
        {
            InitializeComponent();
        }
    }
}
