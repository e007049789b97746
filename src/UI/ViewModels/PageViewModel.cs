/*
 * Base page model whose Name is the key that WizardViewModel.SelectPage matches on.
 */
namespace Bundle.UI
{
	public abstract class PageViewModel
	{
		protected PageViewModel(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
