/*
 * Finds running Internet Explorer windows through the shell's window list and wraps each one as a
 * BrowserInstance that exposes its URL, title, window handle and owning process. The process ID is
 * looked up once, when the wrapper is built, and memory figures are read from that process later.
 */
using System;
using SHDocVw;
using Eureka.Lib.Core;
using Eureka.Lib.Interfaces;
using Eureka.Lib.Memory;

namespace Eureka.Lib.InternetExplorer
{

	public class BrowserInstance : IBrowserInstance
	{

		SHDocVw.InternetExplorer instance;
		int hWnd;
		int processId;

		public BrowserInstance()
		{
		}

		public BrowserInstance(SHDocVw.InternetExplorer ie)
		{
			instance = ie;
			hWnd = ie.HWND;
			processId = ProcessInspector.GetProcessByWindow(hWnd).Id;
		}

		public string URL {
			get {
				return instance.LocationURL;
			}
		}

		public string PageTitle {
			get {
				return instance.LocationName;
			}
		}

		public object BrowserObject {
			get {
				return instance;
			}
		}

		public int HWnd {
			get {
				return hWnd;
			}
		}

		public int ProcessId {
			get {
				return processId;
			}
		}

		public void Close()
		{
			instance.Quit();
		}

		public int GetMemoryUsage()
		{
			System.Diagnostics.Process proc = ProcessInspector.GetProcessById(processId);
			return proc.WorkingSet;
		}

		public void Dispose()
		{
			instance = null;
			GC.SuppressFinalize(this);
		}

	}

	public class Browser : IBrowser
	{
		#region IBrowser Members

		public BrowserInstanceCollection GetInstances()
		{
			BrowserInstanceCollection items = new BrowserInstanceCollection();
			ShellWindowsClass browserList = new ShellWindowsClass();
			foreach (SHDocVw.InternetExplorer browser in browserList)
			{
				try {
					// The cast fails for shell windows that hold no HTML document, and the catch
					// then skips that window, as it does when building the wrapper throws.
					mshtml.IHTMLDocument2 doc = (mshtml.IHTMLDocument2) browser.Document;
					items.Add(new BrowserInstance(browser));
				} catch {
					continue;
				}
			}
			return items;
		}

		#endregion

	}

}
