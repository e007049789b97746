/*
 * Writes a sample bundle data file as XML into the folder of the assembly holding
 * BootstrapperApplicationData, reads it through a new instance, then deletes it. The asserts fix
 * how the reader maps attributes: the bundle DisplayName becomes the name, package rows become
 * packages, and feature rows keep their file order, with Display turned into a display type and
 * Attributes into flags.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Bundle.UI.Tests
{
    public class BootstrapperApplicationDataTests
    {
        [Fact]
        public void ReadsTheBundlePackagesAndFeaturesThatBurnWritesBesideTheAssembly()
        {
            var file = Path.Combine(Path.GetDirectoryName(typeof(BootstrapperApplicationData).Assembly.Location), "BootstrapperApplicationData.xml");
            // The declaration says utf-16, so the text is written with Encoding.Unicode to match
            // it.
            File.WriteAllText(file, @"<?xml version=""1.0"" encoding=""utf-16""?>
<BootstrapperApplicationData xmlns=""http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData"">
  <WixBundleProperties DisplayName=""Contoso Suite"" LogPathVariable=""WixBundleLog"" Compressed=""yes"" PerMachine=""yes"" />
  <WixPackageProperties Package=""NetFx48Web"" Vital=""yes"" DisplayName=""Microsoft .NET Framework 4.8"" PackageType=""Exe"" />
  <WixPackageProperties Package=""ContosoMsi"" Vital=""yes"" DisplayName=""Contoso Tools"" PackageType=""Msi"" />
  <WixPackageFeatureInfo Package=""ContosoMsi"" Feature=""Main"" Size=""0"" Parent="""" Title=""Contoso"" Description=""The program"" Display=""1"" Level=""1"" Directory="""" Attributes=""16"" />
  <WixPackageFeatureInfo Package=""ContosoMsi"" Feature=""Docs"" Size=""0"" Parent=""Main"" Title=""Documentation"" Description=""Manuals"" Display=""4"" Level=""3"" Directory="""" Attributes=""4"" />
  <WixPackageFeatureInfo Package=""ContosoMsi"" Feature=""Internal"" Size=""0"" Parent=""Main"" Title=""Internal"" Description="""" Display=""0"" Level=""1"" Directory="""" Attributes=""0"" />
</BootstrapperApplicationData>", Encoding.Unicode);
            try
            {
                var data = new BootstrapperApplicationData().Data;

                Assert.Equal("Contoso Suite", data.Name);
                Assert.Equal("Contoso Tools", data.Packages.Single(x => x.Id == "ContosoMsi").DisplayName);
                var main = data.PackageFeatures[0];
                // Main's empty Parent comes back as an empty string, not null; Display 1 is odd,
                // which the Windows Installer Feature table treats as expanded, and Attributes 16
                // is its disallow-absent bit.
                Assert.Equal(("Main", "", "ContosoMsi", "Contoso", "The program", 1, FeatureDisplayType.Expand, FeatureAttributes.UIDisallowAbsent),
                    (main.Id, main.ParentId, main.PackageId, main.Title, main.Description, main.Level, main.DisplayType, main.Attributes));
                var docs = data.PackageFeatures[1];
                // Display 4 is even and nonzero, hence collapsed, and Attributes 4 is the
                // favor-advertise bit.
                Assert.Equal(("Main", 3, FeatureDisplayType.Collapse, FeatureAttributes.FavorAdvertise), (docs.ParentId, docs.Level, docs.DisplayType, docs.Attributes));
                // Display 0 hides a feature.
                Assert.Equal(FeatureDisplayType.Hidden, data.PackageFeatures[2].DisplayType);
            }
            finally
            {
                // Removed even when an assert fails, so no later run reads this sample.
                File.Delete(file);
            }
        }
    }
}
