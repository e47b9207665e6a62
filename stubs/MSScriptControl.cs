/*
 * Stand-in for the Microsoft Script Control (MSScriptControl), a Windows component that can't be
 * had here. Only the members the project calls, handing the script work on to the Jint engine.
 */
using System.Reflection;
using Jint;

namespace MSScriptControl
{
	public interface IScriptControl
	{
		string Language { get; set; }
		void AddCode(string code);
		void AddObject(string name, object obj, bool addMembers);
		object Eval(string expression);
		void Reset();
	}

	public class ScriptControlClass : IScriptControl
	{
		private Engine engine = new Engine();

		public string Language { get; set; }

		/// <summary>Runs the code, so its functions and variables stay defined.</summary>
		public void AddCode(string code)
		{
			engine.Execute(code);
		}

		/// <summary>Makes obj reachable under name and, with addMembers, each of its public
		/// properties and methods under its own global name.</summary>
		public void AddObject(string name, object obj, bool addMembers)
		{
			engine.SetValue(name, obj);
			if (!addMembers)
			{
				return;
			}
			foreach (MemberInfo member in obj.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
			{
				if (member is PropertyInfo || (member is MethodInfo && !((MethodInfo)member).IsSpecialName && member.DeclaringType != typeof(object)))
				{
					engine.Execute(string.Format("var {1} = typeof {0}.{1} == 'function' ? {0}.{1}.bind({0}) : {0}.{1};", name, member.Name));
				}
			}
		}

		/// <summary>Evaluates the expression and returns its value as a plain .NET object.</summary>
		public object Eval(string expression)
		{
			return engine.Evaluate(expression).ToObject();
		}

		public void Reset()
		{
			engine = new Engine();
		}
	}
}
