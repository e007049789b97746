/*
 * Holds one selectable feature for the UI, with its package, parent, nested children, install
 * state and check state.
 */
using B3.CoreKit;
using System.Collections.Generic;

namespace Bundle.UI
{
	public class FeatureViewModel : PropertyChangedBase
	{
		private bool _isChecked;

		public string Id { get; set; }
		public string ParentId { get; set; }
		public string PackageId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public bool InstallByDefault { get; set; }
		public int Level { get; set; }
		public IList<FeatureViewModel> Children { get; set; }
		public bool IsInstalled { get; set; }
		public bool IsInstalledInRelated { get; set; }
		public bool IsExpanded { get; set; }
		public bool IsEnabled { get; set; }

		public bool IsChecked
		{
			get => _isChecked;
			// Only IsChecked is set through the base class's SetProperty; every other property is
			// a plain auto-property.
			set => SetProperty(ref _isChecked, value);
		}

		public bool IsCheckedDefault { get; set; }
		public bool IsVisible { get; set; }

		public string ToKey()
		{
			// Joins package and feature ids, so "P1" and "F1" give "P1:F1"; a null part
			// concatenates as empty.
			return PackageId + ":" + Id;
		}
	}
}
