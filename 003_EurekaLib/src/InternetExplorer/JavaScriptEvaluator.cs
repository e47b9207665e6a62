/*
 * Evaluates JavaScript through the Windows Script Control and can expose a browser window to
 * scripts under the name window.
 */
using System;
using MSScriptControl;
using mshtml;

using Eureka.Lib.Core;
using Eureka.Lib.Interfaces;

namespace Eureka.Lib.InternetExplorer
{
	public class JavaScriptEvaluator:IJavaScriptEvaluator
	{

		private IScriptControl scripting = null;
		private IHTMLWindow2 window = null;
		
		public JavaScriptEvaluator()
		{
			scripting = new ScriptControlClass();
			scripting.Language = "JavaScript";
		}
		
		/// <summary>
		/// The engine is created by the Reset call in the Window setter.
		/// </summary>
		public JavaScriptEvaluator(IHTMLWindow2 window)
		{
			Window = window;
		}
		
		public IHTMLWindow2 Window {
			get {
				return window;
			}
			set {
				window = value;
				// Reset builds a fresh engine, so code added earlier with AddCode is gone after
				// the window changes.
				Reset();
			}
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
			// The expression is passed as the argument to a script function named $eureka$eval,
			// which must already be defined in the engine, for example through AddCode.
			return scripting.Eval("$eureka$eval(" + code + ")");
		}

		public TimedEvalResult TimedEval(string code)
		{
			Eureka.Lib.Util.Timer timer = new Eureka.Lib.Util.Timer();
			timer.Start();
			object result = Eval(code);
			timer.Stop();
			return new TimedEvalResult(result, timer.Elapsed);
		}

		public void Reset()
		{
			scripting = new ScriptControlClass();
			scripting.Language = "JavaScript";
			scripting.Reset();
			if (window != null) {
				scripting.AddObject("window", window, true);
			}
		}

		public void Dispose()
		{
			scripting.Reset();
			scripting = null;
			window = null;
			GC.SuppressFinalize(this);
		}

	}

}
