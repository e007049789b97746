// Stand-in for MahApps.Metro's message dialogs: a WPF MessageBox owned by the window.
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
	public enum MessageDialogStyle
	{
		Affirmative,
		AffirmativeAndNegative
	}

	public enum MessageDialogResult
	{
		Negative,
		Affirmative
	}

	public class MetroDialogSettings
	{
		public string AffirmativeButtonText { get; set; }
		public string NegativeButtonText { get; set; }
	}

	public static class DialogManager
	{
		/// <summary>
		/// This stub ignores settings, so custom button texts never appear, unlike MahApps, which
		/// puts them on the dialog buttons.
		/// </summary>
		public static Task<MessageDialogResult> ShowMessageAsync(MetroWindow window, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
		{
			var buttons = style == MessageDialogStyle.AffirmativeAndNegative ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
			var result = MessageBox.Show(window, message, title, buttons);
			return Task.FromResult(result == MessageBoxResult.OK ? MessageDialogResult.Affirmative : MessageDialogResult.Negative);
		}
	}
}
