using Eureka.Lib.Core;

namespace Eureka.Lib.Interfaces
{
	/// <summary>
	/// Interface to a Browser. Classes that should act as a browser should
	/// implement this interface.
	/// </summary>
	public interface IBrowser
	{
		BrowserInstanceCollection GetInstances();
	}
}
