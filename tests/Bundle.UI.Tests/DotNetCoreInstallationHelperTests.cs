/*
 * Each test instance gets its own random temp folder, put first on PATH by the constructor and
 * removed, with PATH restored, by Dispose. A test writes a shell script named dotnet.exe there, so
 * the helper's PATH lookup finds and runs it; its output lines and any standard error output
 * decide the answer.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Bundle.UI.Tests
{
    // Puts a dotnet.exe script on PATH that answers --list-runtimes as the real one does.
    public class DotNetCoreInstallationHelperTests : IDisposable
    {
        readonly string _path = Environment.GetEnvironmentVariable("PATH");
        readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public DotNetCoreInstallationHelperTests()
        {
            Directory.CreateDirectory(_folder);
            // Prepending makes the PATH search reach this folder before any other.
            Environment.SetEnvironmentVariable("PATH", _folder + Path.PathSeparator + _path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", _path);
            Directory.Delete(_folder, true);
        }

        void WriteDotNet(string script)
        {
            var file = Path.Combine(_folder, "dotnet.exe");
            File.WriteAllText(file, "#!/bin/sh\n" + script + "\n");
            // The script runs only once it has the execute bit; waiting ensures chmod has finished
            // first.
            Process.Start("chmod", $"+x \"{file}\"").WaitForExit();
        }

        [Theory]
        [InlineData(DotNetCoreInstallationHelper.NetCoreRuntime, "6.0.2", true)]
        [InlineData(DotNetCoreInstallationHelper.NetCoreRuntime, "7.0.0", false)]
        [InlineData(DotNetCoreInstallationHelper.NetCoreRuntime, "8.0.3", false)]
        [InlineData(DotNetCoreInstallationHelper.AspNetCoreRuntime, "8.0.0", false)]
        public void AListedRuntimeOfTheSameMajorAtOrAboveTheRequiredOneIsInstalled(string runtime, string required, bool expected)
        {
            // Listed are NETCore 6.0.5 and 8.0.1 and AspNetCore 6.0.5. Required 6.0.2 passes on
            // 6.0.5; 7.0.0 fails because no 7.x is listed, even though 8.0.1 is higher; 8.0.3
            // fails because 8.0.1 is lower; AspNetCore 8.0.0 fails because the NETCore 8.0.1 line
            // does not count for it.
            WriteDotNet(@"echo 'Microsoft.AspNetCore.App 6.0.5 [C:\Program Files\dotnet\shared\Microsoft.AspNetCore.App]'
echo 'Microsoft.NETCore.App 6.0.5 [C:\Program Files\dotnet\shared\Microsoft.NETCore.App]'
echo 'Microsoft.NETCore.App 8.0.1 [C:\Program Files\dotnet\shared\Microsoft.NETCore.App]'");

            Assert.Equal(expected, DotNetCoreInstallationHelper.IsRuntimeInstalled(runtime, new Version(required)));
        }

        [Fact]
        public void NoRuntimeIsInstalledWithoutDotNet()
        {
            // No script is written here, so the temp folder offers no dotnet.exe.
            Assert.False(DotNetCoreInstallationHelper.IsRuntimeInstalled(DotNetCoreInstallationHelper.NetCoreRuntime, new Version(6, 0)));
        }

        [Fact]
        public void NoRuntimeIsInstalledWhenDotNetWritesToStandardError()
        {
            WriteDotNet(@"echo 'Microsoft.NETCore.App 6.0.5 [C:\Program Files\dotnet\shared\Microsoft.NETCore.App]'
echo 'The dotnet host is damaged.' >&2");

            // The listed 6.0.5 would satisfy 6.0, so only the standard error line makes the answer
            // false.
            Assert.False(DotNetCoreInstallationHelper.IsRuntimeInstalled(DotNetCoreInstallationHelper.NetCoreRuntime, new Version(6, 0)));
        }
    }
}
