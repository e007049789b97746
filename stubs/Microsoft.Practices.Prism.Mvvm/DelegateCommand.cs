// Stand-in for Prism.Mvvm's DelegateCommand: CommunityToolkit.Mvvm's RelayCommand does the work.
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace Microsoft.Practices.Prism.Commands
{
	/// <summary>
	/// Forwards every member to a RelayCommand built from both delegates.
	/// </summary>
	public class DelegateCommand : ICommand
	{
		readonly RelayCommand _command;

		public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
		{
			_command = new RelayCommand(executeMethod, canExecuteMethod);
		}

		public event EventHandler CanExecuteChanged
		{
			add => _command.CanExecuteChanged += value;
			remove => _command.CanExecuteChanged -= value;
		}

		public bool CanExecute(object parameter) => _command.CanExecute(parameter);

		public void Execute(object parameter) => _command.Execute(parameter);

		public void RaiseCanExecuteChanged() => _command.NotifyCanExecuteChanged();
	}
}
