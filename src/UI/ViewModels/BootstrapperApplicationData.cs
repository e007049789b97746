/*
 * Reads the XML file Burn places beside the bootstrapper application assembly and maps it into
 * plain data objects: the bundle's display name, one Package per package element and one
 * PackageFeature per feature element. All reading happens once, in the constructor, and the result
 * is exposed through Data. Element names are matched in the WiX BootstrapperApplicationData
 * namespace, so elements in any other namespace are ignored.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Bundle.UI
{
	// What Burn writes about the bundle into BootstrapperApplicationData.xml beside the BA assembly.
	public class BootstrapperApplicationData
	{
		static readonly XNamespace _namespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

		public BootstrapperApplicationData()
		{
			var folder = Path.GetDirectoryName(typeof(BootstrapperApplicationData).Assembly.Location);
			var root = XDocument.Load(Path.Combine(folder, "BootstrapperApplicationData.xml")).Root;

			// If the bundle-properties element is absent, ?. leaves Name null, and a missing
			// string attribute also casts to null. A missing Level, Display or Attributes
			// attribute makes its int cast throw, which fails the whole load.
			Data = new BundleData
			{
				Name = (string)root.Element(_namespace + "WixBundleProperties")?.Attribute("DisplayName"),
				Packages = root.Elements(_namespace + "WixPackageProperties")
					.Select(x => new Package
					{
						Id = (string)x.Attribute("Package"),
						DisplayName = (string)x.Attribute("DisplayName"),
					})
					.ToList(),
				PackageFeatures = root.Elements(_namespace + "WixPackageFeatureInfo")
					.Select(x => new PackageFeature
					{
						Id = (string)x.Attribute("Feature"),
						ParentId = (string)x.Attribute("Parent"),
						PackageId = (string)x.Attribute("Package"),
						Title = (string)x.Attribute("Title"),
						Description = (string)x.Attribute("Description"),
						Level = (int)x.Attribute("Level"),
						DisplayType = ToDisplayType((int)x.Attribute("Display")),
						Attributes = (FeatureAttributes)(int)x.Attribute("Attributes"),
					})
					.ToList(),
			};
		}

		public BundleData Data { get; }

		// Windows Installer's Display column: 0 hides the feature, odd shows it expanded, even collapsed.
		static FeatureDisplayType ToDisplayType(int display)
		{
			// For example, 0 gives Hidden, 3 gives Expand and 4 gives Collapse.
			return display == 0
				? FeatureDisplayType.Hidden
				: display % 2 == 1 ? FeatureDisplayType.Expand : FeatureDisplayType.Collapse;
		}
	}

	/// <summary>
	/// A plain field bag filled by BootstrapperApplicationData, whose lists are built once at load.
	/// </summary>
	public class BundleData
	{
		public string Name;
		public IList<Package> Packages;
		public IList<PackageFeature> PackageFeatures;
	}

	public class Package
	{
		public string Id;
		public string DisplayName;
	}
}
