/*
 * Holds wizard navigation state: Pages lists every page model, CurrentPage raises change
 * notifications through Prism's SetProperty, and a stack of earlier pages supports going back.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Practices.Prism.Mvvm;

namespace Bundle.UI
{
	public class WizardViewModel : BindableBase
	{
		readonly Stack<PageViewModel> _previousPages = new Stack<PageViewModel>();
		PageViewModel _currentPage;

		public ObservableCollection<PageViewModel> Pages { get; } = new ObservableCollection<PageViewModel>();

		public PageViewModel CurrentPage
		{
			get => _currentPage;
			set => SetProperty(ref _currentPage, value);
		}

		public void SelectPage(string name)
		{
			// First throws if no page has this name, and with duplicate names the earliest one
			// added wins.
			var page = Pages.First(x => x.Name == name);
			// Selecting the page already shown leaves the history untouched.
			if (page != CurrentPage)
			{
				_previousPages.Push(CurrentPage);
				CurrentPage = page;
			}
		}

		public void SelectPreviousPage()
		{
			// On an empty history this does nothing and the current page stays.
			if (_previousPages.Count > 0)
			{
				CurrentPage = _previousPages.Pop();
			}
		}
	}
}
