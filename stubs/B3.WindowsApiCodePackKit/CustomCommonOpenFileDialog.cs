// Stand-in for B3.WindowsApiCodePackKit's folder picker: Windows Forms' FolderBrowserDialog.
using System;
using System.Windows.Forms;
using B3.CoreKit;

namespace B3.WindowsApiCodePackKit
{
	/// <summary>
	/// Returns the picked folder, or null if cancelled.
	/// </summary>
	public static class CustomCommonOpenFileDialog
	{
		public static IUrl SelectFolder()
		{
			using var dialog = new FolderBrowserDialog();
			return dialog.ShowDialog() == DialogResult.OK
				? new Url(dialog.SelectedPath, UrlParseOptions.None, UriKind.Absolute)
				: null;
		}
	}
}
