/*
 * Installer page model named after WizardPage.InstallSettings, which is the key SelectPage looks
 * it up by.
 */
namespace Bundle.UI
{
	public class InstallSettingsPageViewModel : InstallerPageViewModel
	{
		public InstallSettingsPageViewModel(IInstallerViewModel installer)
			: base(WizardPage.InstallSettings.ToString(), installer)
		{ }
	}
}
