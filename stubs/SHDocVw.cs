/*
 * Stand-in for SHDocVw, Internet Explorer and the shell's list of its open windows, which can't be
 * had here. Only the members the project calls: the open windows are the HTML files named in the
 * environment variable SHELLWINDOWS (paths separated by ':'), each page living in this process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using mshtml;

namespace SHDocVw
{
	public interface InternetExplorer
	{
		object Document { get; }
		int HWND { get; }
		string LocationURL { get; }
		string LocationName { get; }
		bool Busy { get; }
		void Refresh();
		void Quit();
	}

	public class InternetExplorerClass : InternetExplorer
	{
		private readonly HTMLDocumentClass document;

		public InternetExplorerClass(string path)
		{
			document = new HTMLDocumentClass(path);
		}

		public object Document
		{
			get { return document; }
		}

		/// <summary>The pages live in this process and have no native window.</summary>
		public int HWND
		{
			get { return 0; }
		}

		public string LocationURL
		{
			get { return document.url; }
		}

		public string LocationName
		{
			get { return document.title; }
		}

		/// <summary>Loading is synchronous.</summary>
		public bool Busy
		{
			get { return false; }
		}

		internal bool Closed { get; private set; }

		public void Refresh()
		{
			document.Load();
		}

		public void Quit()
		{
			Closed = true;
		}
	}

	public class ShellWindowsClass : IEnumerable
	{
		private static readonly Dictionary<string, InternetExplorerClass> windows = new Dictionary<string, InternetExplorerClass>();

		public IEnumerator GetEnumerator()
		{
			List<InternetExplorer> open = new List<InternetExplorer>();
			string list = Environment.GetEnvironmentVariable("SHELLWINDOWS") ?? "";
			foreach (string file in list.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string path = Path.GetFullPath(file);
				InternetExplorerClass window;
				if (!windows.TryGetValue(path, out window))
				{
					window = new InternetExplorerClass(path);
					windows[path] = window;
				}
				if (!window.Closed)
				{
					open.Add(window);
				}
			}
			return open.GetEnumerator();
		}
	}
}
