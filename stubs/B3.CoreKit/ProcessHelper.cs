// Stand-in for B3.CoreKit's ProcessHelper: finds programs on PATH, starts them and captures their output.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace B3.CoreKit
{
	/// <summary>
	/// Looks a program up on PATH and starts it; RunProcess also reads stdout and stderr fully and
	/// saves each to a temp file, stderr only when it is not empty, and ignores ExecContext.
	/// </summary>
	public class ExecContext
	{
	}

	public static class ProcessHelper
	{
		public static string GetExeFullPath(string exeName)
		{
			var path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
			return path.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries)
				.Select(folder => Path.Combine(folder.Trim('"'), exeName))
				.Where(File.Exists)
				.Select(Path.GetFullPath)
				.FirstOrDefault();
		}

		public static bool RunProcess(ExecContext context, IUrl program, bool useShellExecute, string arguments, bool createNoWindow, bool waitForExit, out string stdoutPath, out string stderrPath)
		{
			stdoutPath = null;
			stderrPath = null;
			var startInfo = CreateStartInfo(program, useShellExecute, arguments);
			startInfo.CreateNoWindow = createNoWindow;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			Process process;
			try
			{
				process = Process.Start(startInfo);
			}
			catch (Win32Exception)
			{
				return false;
			}
			using (process)
			{
				Task<string> stderr = process.StandardError.ReadToEndAsync();
				string stdout = process.StandardOutput.ReadToEnd();
				if (waitForExit)
				{
					process.WaitForExit();
				}
				stdoutPath = Path.GetTempFileName();
				File.WriteAllText(stdoutPath, stdout);
				if (stderr.Result.Length > 0)
				{
					stderrPath = Path.GetTempFileName();
					File.WriteAllText(stderrPath, stderr.Result);
				}
			}
			return true;
		}

		public static Process StartProcess(ExecContext context, IUrl program, bool useShellExecute, string arguments)
		{
			return Process.Start(CreateStartInfo(program, useShellExecute, arguments));
		}

		static ProcessStartInfo CreateStartInfo(IUrl program, bool useShellExecute, string arguments)
		{
			return new ProcessStartInfo(program.ToFileSystemPath(), arguments) { UseShellExecute = useShellExecute };
		}
	}
}
