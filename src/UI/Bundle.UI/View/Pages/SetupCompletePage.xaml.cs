/*
 * Code-behind for a page control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bundle.UI
{
    public partial class SetupCompletePage : UserControl
    {
        public SetupCompletePage()
        {
            InitializeComponent();
        }
    }
}
