/*
 * Passes the SelectFeatures page name and the installer to the base page.
 */
namespace Bundle.UI
{
	public class SelectFeaturesPageViewModel : InstallerPageViewModel
	{
		public SelectFeaturesPageViewModel(
			IInstallerViewModel installer)
			: base(
				WizardPage.SelectFeatures.ToString(),
				installer)
		{ }
	}
}
