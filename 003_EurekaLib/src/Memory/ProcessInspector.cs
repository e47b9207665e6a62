/*
 * Finds the process behind a window handle, and reads a process's working set in bytes.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Eureka.Lib.Memory
{
	public class ProcessInspector
	{
		[DllImport("user32.dll")]
		private static extern int GetWindowThreadProcessId(int hWnd, out int processId);

		public static Process GetProcessByWindow(int hWnd)
		{
			Process[] processes = Process.GetProcesses();

			for(int i = 0; i < processes.Length; i++)
			{
				if(processes[i].MainWindowHandle.ToInt32() == hWnd)
				{
					return processes[i];
				}
			}

			// When no process has this handle as its main window, user32 reports the window's
			// owning process id instead.
			int pId;
			GetWindowThreadProcessId(hWnd, out pId);
			return GetProcessById(pId);
		}

		public static Process GetProcessById(int pId)
		{
			return Process.GetProcessById(pId);
		}

		public static int GetProcessMemoryUsageById(int pId)
		{
			Process proc = GetProcessById(pId);
			return proc.WorkingSet; // in bytes
		}
	}
}
