/*
 * Holds only a list of elements, which the constructor creates empty.
 */
using System.Collections;

namespace Eureka.Lib.InternetExplorer.Leaks
{
	public class JSHook
	{
		private ArrayList elements;

		public JSHook()
		{
			elements = new ArrayList();
		}

	}

}
