/*
 * Finds the installed versions of a named .NET runtime by running dotnet with --list-runtimes and
 * parsing its saved stdout. GetInstalledRuntimeVersions returns null when dotnet.exe is not found,
 * the run fails or stderrPath is non-empty, and otherwise returns a sorted list without
 * duplicates. TryGetInstalledRuntimeVersions turns any exception into null, and IsRuntimeInstalled
 * turns null into false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using B3.CoreKit;

namespace Bundle.UI
{
	public static class DotNetCoreInstallationHelper
	{
		public const string NetCoreRuntime = "Microsoft.NETCore.App";

		public const string AspNetCoreRuntime = "Microsoft.AspNetCore.App";

		public static IList<Version> GetInstalledRuntimeVersions(
			string runtimeName)
		{
			var dotnetProcessName = 
				"dotnet.exe";

			var exePath =
				ProcessHelper
					.GetExeFullPath(
						dotnetProcessName);

			if (exePath == null)
			{
				return null;
			}

			if (ProcessHelper.RunProcess(new ExecContext(),
					new Url(dotnetProcessName, UrlParseOptions.None, UriKind.RelativeOrAbsolute), false,
					"--list-runtimes", true, true, out var stdoutPath, out var stderrPath))
			{
				// A non-empty stderrPath gives null, whatever stdout holds.
				if (!string.IsNullOrEmpty(
					stderrPath))
				{
					return null;
				}

				// Matches a trimmed line such as "Microsoft.NETCore.App 6.0.25 [dir]". A suffixed
				// version like "6.0.0-rc.1" has no space after its three numbers, so it is
				// skipped.
				var regex =
					new Regex(
						"^" +
						Regex.Escape(runtimeName) +
						" (\\d+\\.\\d+\\.\\d+) ");

				var versionsSet =
					new HashSet<Version>();

				foreach (var line in
					new FileLines(
						stdoutPath))
				{
					var match =
						regex.Match(
							line.ToString().Trim());

					if (match.Success)
					{
						versionsSet
							.Add(
								new Version(match.Groups[1].Value));
					}
				}

				var result =
					versionsSet
						.ToList();

				result.Sort();

				return result;
			}

			return null;
		}

		public static IList<Version> TryGetInstalledRuntimeVersions(
			string runtimeName)
		{
			try
			{
				return
					GetInstalledRuntimeVersions(
						runtimeName);
			}
			catch
			{
				return null;
			}
		}

		public static bool IsRuntimeInstalled(
			string runtimeName,
			Version minimumVersion)
		{
			var versions =
				TryGetInstalledRuntimeVersions(
					runtimeName);

			if (versions == null)
			{
				return false;
			}

			// The major version must be equal. With a minimum of 6.0.2, 6.0.5 passes but 7.0.1
			// does not.
			return
				versions
					.Any(
						version =>
							version.Major ==
								minimumVersion.Major &&
							version >= minimumVersion);
		}
	}
}
