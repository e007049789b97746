/*
 * Drives the Engine extension methods over a fresh TestEngine for each test: values go in through
 * its Variables dictionary, and what the extensions write back through Engine's string variables
 * is read from there too.
 */
using Xunit;

namespace Bundle.UI.Tests
{
    public class EngineExtensionsTests
    {
        readonly TestEngine _burn = new TestEngine();

        [Fact]
        public void InstallFolderIsFormattedAfterItsNameWhichBecomesOneFolderName()
        {
            _burn.Variables["ProductName"] = "Contoso: Tools?";
            _burn.Variables["ProgramFiles64Folder"] = @"C:\Program Files\";
            _burn.Variables["InstallFolderName"] = @"[ProductName] <x64>\";
            _burn.Variables["InstallFolder"] = @"[ProgramFiles64Folder]Contoso\[InstallFolderName]";
            var engine = TestEngine.Create(_burn);

            // the order of WpfBootstrapperApplication.InitVariables
            engine.StringVariables["InstallFolderName"] = engine.FormatInstallFolderName(engine.StringVariables["InstallFolderName"]);
            // InstallFolder is formatted after InstallFolderName has been cleaned, so its
            // [InstallFolderName] expands to the cleaned name, not the raw one.
            engine.StringVariables["InstallFolder"] = engine.FormatInstallFolder(engine.StringVariables["InstallFolder"]);

            // The expected name has lost the colon, the question mark, the angle brackets and the
            // trailing backslash of the expanded value.
            Assert.Equal("Contoso Tools x64", _burn.Variables["InstallFolderName"]);
            Assert.Equal(@"C:\Program Files\Contoso\Contoso Tools x64", _burn.Variables["InstallFolder"]);
        }

        [Fact]
        public void FormatVariableExpandsTheReferencesInTheValue()
        {
            _burn.Variables["InstallFolder"] = @"C:\Program Files\Contoso";
            _burn.Variables["PostInstallProcess"] = @"""[InstallFolder]\Contoso.exe"" --first-run";

            Assert.Equal(@"""C:\Program Files\Contoso\Contoso.exe"" --first-run", TestEngine.Create(_burn).FormatVariable("PostInstallProcess"));
        }

        [Theory]
        [InlineData("x64", "1", true)]
        [InlineData("x64", null, false)]
        [InlineData("x86", null, true)]
        [InlineData(null, null, true)]
        public void OnlyA64BitBundleOnA32BitWindowsIsIncompatible(string platform, string versionNT64, bool expected)
        {
            // A null case leaves the variable unset, which TestEngine's condition check reads as
            // false.
            if (platform != null) _burn.Variables["Platform"] = platform;
            if (versionNT64 != null) _burn.Variables["VersionNT64"] = versionNT64;

            Assert.Equal(expected, TestEngine.Create(_burn).EnsureCompatiblePlatform());
        }
    }
}
