/*
 * Window operations that WpfBootstrapperApplication provides: message boxes, closing the UI,
 * running work on the UI thread and reading the main window handle.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Bundle.UI
{
    public interface IUIInteractionService
    {
        void ShowMessageBox(string message);
        Task<MessageBoxResult> ShowMessageBoxAsync(string title, string message, object settings);

        void CloseUIAndExit();
        void RunOnUIThread(System.Action body);
        IntPtr GetMainWindowHandle();
    }
}
