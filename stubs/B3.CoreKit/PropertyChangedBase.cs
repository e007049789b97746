// Stand-in for B3.CoreKit's PropertyChangedBase: CommunityToolkit.Mvvm's ObservableObject does the work.
using CommunityToolkit.Mvvm.ComponentModel;

namespace B3.CoreKit
{
	public abstract class PropertyChangedBase : ObservableObject
	{
	}
}
