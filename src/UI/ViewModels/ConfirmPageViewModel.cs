using System.Windows.Input;

namespace Bundle.UI
{
	/// <summary>
	/// Wizard page model for a yes/no question; it holds the message text and the commands bound to
	/// its two answers, and runs no logic itself.
	/// </summary>
	public class ConfirmPageViewModel : PageViewModel
	{
		public ConfirmPageViewModel(string name, string message, ICommand yesCommand, ICommand noCommand)
			: base(name)
		{
			Message = message;
			YesCommand = yesCommand;
			NoCommand = noCommand;
		}

		public string Message { get; }
		public ICommand YesCommand { get; }
		public ICommand NoCommand { get; }
	}
}
