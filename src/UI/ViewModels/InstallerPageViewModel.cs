/*
 * Base for pages that need the shared installer view model, exposed through Installer for binding.
 */
namespace Bundle.UI
{
	public class InstallerPageViewModel : PageViewModel
	{
		public InstallerPageViewModel(string name, IInstallerViewModel installer)
			: base(name)
		{
			Installer = installer;
		}

		public IInstallerViewModel Installer { get; }
	}
}
