/*
 * Holds one Windows Installer feature's ids, text, level, display type and attributes.
 */
using Microsoft.Deployment.WindowsInstaller;

namespace Bundle.UI
{
	public class PackageFeature
	{
		public string Id;
		public string ParentId;
		public string PackageId;
		public string Title;
		public string Description;
		public int Level;
		public FeatureDisplayType DisplayType;
		public FeatureAttributes Attributes;
	}
}
