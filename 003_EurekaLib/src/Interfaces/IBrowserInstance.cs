using System;
using Eureka.Lib.Core;

namespace Eureka.Lib.Interfaces
{
	/// <summary>
	/// Interface to a single running browser instance.
	/// </summary>
	public interface IBrowserInstance:IDisposable
	{
		#region Properties
		
		string URL {
			get;
		}

		string PageTitle {
			get;
		}

		int HWnd {
			get;
		}

		int ProcessId {
			get;
		}

		object BrowserObject {
			get;
		}
		
		#endregion

		void Close();
		int GetMemoryUsage();
	}
}
