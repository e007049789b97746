/*
 * The installer's main window, exported to MEF under the contract name InstallerMainWindow; MEF
 * supplies the view model, which becomes the binding context and receives each Closing event
 * before the window closes.
 */
using MahApps.Metro.Controls;
using System.ComponentModel.Composition;

namespace Bundle.UI
{
    [Export("InstallerMainWindow", typeof(MetroWindow))]
    public partial class InstallerMainWindow : MetroWindow
    {
        [ImportingConstructor]
        public InstallerMainWindow(InstallerMainWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Closing += viewModel.OnWindowClosing;
            // WpfBootstrapperApplication.Run waits in Dispatcher.Run until the window has closed.
            Closed += (sender, e) => Dispatcher.InvokeShutdown();
        }
    }
}
