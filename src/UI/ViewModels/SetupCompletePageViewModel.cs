using System.Collections.Generic;
using System.Windows.Input;

namespace Bundle.UI
{
	/// <summary>
	/// Immutable model for the setup completion page, carrying the outcome title, message, error
	/// lines and the exit and restart commands. The caller chooses its name, which is also its
	/// lookup key in WizardViewModel.
	/// </summary>
	public class SetupCompletePageViewModel : InstallerPageViewModel
	{
		public SetupCompletePageViewModel(string name, IInstallerViewModel installer, string title, string message, IEnumerable<string> errors, ICommand exitCommand, ICommand restartCommand)
			: base(name, installer)
		{
			Title = title;
			Message = message;
			Errors = errors;
			ExitCommand = exitCommand;
			RestartCommand = restartCommand;
		}

		public string Title { get; }
		public string Message { get; }
		public IEnumerable<string> Errors { get; }
		public ICommand ExitCommand { get; }
		public ICommand RestartCommand { get; }
	}
}
