// Stand-in for Prism.Mvvm's BindableBase: CommunityToolkit.Mvvm's ObservableObject does the work.
using CommunityToolkit.Mvvm.ComponentModel;

namespace Microsoft.Practices.Prism.Mvvm
{
	public abstract class BindableBase : ObservableObject
	{
	}
}
