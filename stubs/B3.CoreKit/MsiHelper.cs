// Stand-in for B3.CoreKit's MsiHelper.
using System;
using System.Threading;

namespace B3.CoreKit
{
	public static class MsiHelper
	{
		// Windows Installer holds this mutex while it runs an installation.
		public static bool IsWindowsInstallerRunning()
		{
			try
			{
				if (!Mutex.TryOpenExisting(@"Global\_MSIExecute", out var mutex))
				{
					return false;
				}
				mutex.Dispose();
				return true;
			}
			catch (UnauthorizedAccessException)
			{
				return true;
			}
		}
	}
}
