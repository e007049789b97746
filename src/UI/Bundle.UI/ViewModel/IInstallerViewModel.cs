/*
 * Read-only state and commands that the installer wizard's view model exposes: progress values,
 * status text, the install folder, the chosen installation type, feature lists and the commands
 * behind wizard actions. Features is an IList, while AllFeatures and ModifiedFeatures are only
 * enumerable. LaunchPostInstallProcess is the one member with a setter. Every command is exposed
 * as an ICommand, so callers check CanExecute and call Execute without knowing what each action
 * does.
 */
using System.Collections;
using System.Windows.Input;

namespace Bundle.UI
{
    public interface IInstallerViewModel
    {
        int GlobalProgress { get; }
        int LocalProgress { get; }

        string Message { get;}
        string CurrentPackage { get; }
        string InstallFolder { get; }

        InstallationType InstallationType { get; }
        IList Features { get; }
        IEnumerable AllFeatures { get; }
        IEnumerable ModifiedFeatures { get; }
        bool HasOptionalFeatures { get; }

        ICommand ExitCommand { get; }
        ICommand AttemptCancelCommand { get; }
        ICommand CancelCommand { get; }
        ICommand PreviousPageCommand { get; }

        ICommand SelectFeaturesCommand { get; }
        ICommand ResetDefaultFeaturesCommand { get; }
        ICommand InstallFeaturesCommand { get; }

        ICommand InstallCommand { get; }
        ICommand ModifyCommand { get; }
        ICommand AttemptRepairCommand { get; }
        ICommand RepairCommand { get; }
        ICommand AttemptUninstallCommand { get; }
        ICommand UninstallCommand { get; }
        
        ICommand BrowseCommand { get; }


        bool CanLaunchPostInstallProcess { get; }
        bool LaunchPostInstallProcess { get; set; }
        string PostInstallProcessDescription { get; }
    }
}
