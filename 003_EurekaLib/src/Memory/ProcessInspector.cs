using System;
using System.Diagnostics;

namespace Eureka.Lib.Memory
{
	public class ProcessInspector
	{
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

			return null;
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
