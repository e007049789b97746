/*
 * Extension methods on the Burn engine that expand formatted strings, reduce a formatted install
 * folder name to a legal Windows path segment, and check that a bundle marked x64 is running on
 * 64-bit Windows.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Linq;

namespace Bundle.UI
{
    public static class EngineExtensions
    {
        // The bundle states its platform in this variable; Burn sets VersionNT64 on 64-bit Windows only.
        const string cPlatform = "Platform";
        const string cInvalidFolderNameChars = "<>:\"/\\|?*";

        public static string FormatVariable(this Engine engine, string name)
        {
            return engine.FormatString(engine.StringVariables[name]);
        }

        public static string FormatInstallFolderName(this Engine engine, string value)
        {
            var name = engine.FormatString(value);
            // Keeps no control characters and none of the reserved ones, then trims spaces and
            // trailing dots: " My:App. " loses the colon, trims to "MyApp." and ends as "MyApp".
            return new string(name.Where(c => c >= ' ' && cInvalidFolderNameChars.IndexOf(c) < 0).ToArray()).Trim().TrimEnd('.');
        }

        public static string FormatInstallFolder(this Engine engine, string value)
        {
            return engine.FormatString(value);
        }

        public static bool EnsureCompatiblePlatform(this Engine engine)
        {
            bool is64BitBundle = engine.StringVariables.Contains(cPlatform) && engine.StringVariables[cPlatform] == "x64";
            // A bundle with no Platform variable, or with any value other than x64, passes without
            // checking the OS.
            return !is64BitBundle || engine.EvaluateCondition("VersionNT64");
        }
    }
}
