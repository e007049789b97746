/*
 * Installer page model named after WizardPage.ModifySettings, the key SelectPage uses.
 */
namespace Bundle.UI
{
	public class ModifySettingsPageViewModel : InstallerPageViewModel
	{
		public ModifySettingsPageViewModel(IInstallerViewModel installer)
			: base(WizardPage.ModifySettings.ToString(), installer)
		{ }
	}
}
