/*
 * Passes the ConfirmFeatures page name and the installer to the base page.
 */
namespace Bundle.UI
{
	public class ConfirmFeaturesPageViewModel : InstallerPageViewModel
	{
		public ConfirmFeaturesPageViewModel(
			IInstallerViewModel installer)
			: base(
				WizardPage.ConfirmFeatures.ToString(),
				installer)
		{ }
	}
}
