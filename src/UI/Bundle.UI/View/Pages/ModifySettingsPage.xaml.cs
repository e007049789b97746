/*
 * Code-behind for a wizard page view; it only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bundle.UI
{
    public partial class ModifySettingsPage : UserControl
    {
        public ModifySettingsPage()
        {
            InitializeComponent();
        }
    }
}
