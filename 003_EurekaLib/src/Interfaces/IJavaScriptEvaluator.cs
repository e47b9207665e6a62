/*
 * Contract for a disposable script engine that takes code and host objects, evaluates expressions
 * and times evaluations.
 */
using System;
using Eureka.Lib.Core;

namespace Eureka.Lib.Interfaces
{
	public interface IJavaScriptEvaluator:IDisposable
	{

		void AddCode(string code);
		void AddObject(string name, object obj, bool addMembers);
		object Eval(string code);
		TimedEvalResult TimedEval(string code);
		void Reset();

	}
}
