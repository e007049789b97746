/*
 * Code-behind for a wizard page view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bundle.UI
{
    public partial class ConfirmPage : UserControl
    {
        public ConfirmPage()
        {
            InitializeComponent();
        }
    }
}
