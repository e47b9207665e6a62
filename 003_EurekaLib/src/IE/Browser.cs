using System.Collections;

using SHDocVw;
using mshtml;

namespace Eureka.Lib.IE
{
	public class Browser
	{
		public static ArrayList GetInstances()
		{
			ArrayList list = new ArrayList();
			ShellWindowsClass dom = new ShellWindowsClass();
			foreach(SHDocVw.InternetExplorer ie in dom)
			{
				try
				{
					//make sure this is an instance of IE and not Windows Explorer
					IHTMLDocument2 htmldoc = (IHTMLDocument2)ie.Document;
					list.Add(ie);
				}
				catch
				{
					//not an IE object; don't add to list and drop on floor
				}
			}
			return list;
		}
	}
}
