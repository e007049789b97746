/*
 * Installer page model named after WizardPage.InstallProgress, so SelectPage finds it by that
 * name.
 */
namespace Bundle.UI
{
	public class InstallProgressPageViewModel : InstallerPageViewModel
	{
		public InstallProgressPageViewModel(IInstallerViewModel installer)
			: base(WizardPage.InstallProgress.ToString(), installer)
		{ }
	}
}
