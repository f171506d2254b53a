using System;
using System.Diagnostics;

namespace FC6ModInstaller
{
	public partial class App
	{
		/// <summary>Brings the main window of the instance that is already running to the front.</summary>
		private void ShowExistingWindow()
		{
			using Process current = Process.GetCurrentProcess();
			foreach (Process process in Process.GetProcessesByName(current.ProcessName))
			{
				if (process.Id != current.Id && process.MainWindowHandle != IntPtr.Zero)
				{
					ShowWindow(process.MainWindowHandle, SW_SHOWNORMAL);
					SetForegroundWindow(process.MainWindowHandle);
					break;
				}
			}
		}
	}
}
