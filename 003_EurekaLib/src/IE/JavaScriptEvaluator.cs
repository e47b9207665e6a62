/*
 * Wraps a JavaScript script control so code can be added and evaluated against an Internet
 * Explorer window.
 */
using mshtml;
using MSScriptControl;

namespace Eureka.Lib.IE
{
	public class JavaScriptEvaluator
	{
		private IScriptControl scripting;
		private IHTMLWindow2 window;
		

		public JavaScriptEvaluator()
		{
			scripting = new ScriptControlClass();
			scripting.Language = "JavaScript";
		}

		public void AttachTo(IHTMLWindow2 window)
		{
			this.window = window;
			// Passing true exposes the window's members as globals, so scripts can use them
			// without the window. prefix.
			scripting.AddObject("window", window, true);
		}

		public void AddCode(string code)
		{
			scripting.AddCode(code);
		}

		public void AddObject(string name, object obj, bool addMembers)
		{
			scripting.AddObject(name, obj, addMembers);
		}

		public object Eval(string code)
		{
			return scripting.Eval(code);
		}

		public void Reset()
		{
			window = null;
			scripting.Reset();
		}
	}
}
