/*
 * Stand-in for mshtml, Internet Explorer's HTML document object model, which can't be had here.
 * Only the members the project calls: a document read from an HTML file through HtmlAgilityPack,
 * its window and its nodes, each page with its own Jint engine for the window's scripts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HtmlAgilityPack;
using Jint;
using Jint.Native.Function;

namespace mshtml
{
	public interface IHTMLDocument
	{
		object Script { get; }
	}

	public interface IHTMLDocument2
	{
		string title { get; }
		string url { get; }
		IHTMLWindow2 parentWindow { get; }
		IHTMLElement body { get; }
	}

	public interface IHTMLWindow2
	{
		IHTMLDocument2 document { get; }
		object execScript(string code, string language);
	}

	public interface IHTMLElement
	{
		string tagName { get; }
		string id { get; }
		string className { get; }
		string outerHTML { get; }
		object document { get; }
	}

	public interface IHTMLDOMNode
	{
		int nodeType { get; }
		string nodeName { get; }
		object nodeValue { get; }
		IHTMLDOMNode firstChild { get; }
		IHTMLDOMNode nextSibling { get; }
	}

	public class HTMLDocumentClass : IHTMLDocument, IHTMLDocument2
	{
		private readonly string path;
		private readonly Dictionary<HtmlNode, HTMLDOMNodeClass> nodes = new Dictionary<HtmlNode, HTMLDOMNodeClass>();
		private HtmlDocument html;
		private string scriptKey;
		private object script;

		public HTMLDocumentClass(string path)
		{
			this.path = path;
			parentWindow = new HTMLWindowClass(this);
			Load();
		}

		/// <summary>Reads the file again; the nodes read before are dropped.</summary>
		public void Load()
		{
			html = new HtmlDocument();
			html.Load(path);
			nodes.Clear();
		}

		public string title
		{
			get
			{
				HtmlNode node = html.DocumentNode.SelectSingleNode("//title");
				return node == null ? "" : HtmlEntity.DeEntitize(node.InnerText).Trim();
			}
		}

		public string url
		{
			get { return new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri; }
		}

		public IHTMLWindow2 parentWindow { get; private set; }

		public IHTMLElement body
		{
			get { return (IHTMLElement)Wrap(html.DocumentNode.SelectSingleNode("//body")); }
		}

		/// <summary>An object whose public methods are the global functions the page's engine
		/// defines now; the same object while those functions stay the same.</summary>
		public object Script
		{
			get
			{
				Engine engine = ((HTMLWindowClass)parentWindow).Engine;
				var functions = engine.Global.GetOwnProperties()
					.Where(p => p.Value.Enumerable && p.Value.Value is Function)
					.Select(p => new KeyValuePair<string, int>(p.Key.ToString(), (int)p.Value.Value.Get("length").AsNumber()))
					.ToList();
				string key = string.Join(",", functions.Select(f => f.Key + "/" + f.Value));
				if (script == null || key != scriptKey)
				{
					script = ScriptObject.Create(engine, functions);
					scriptKey = key;
				}
				return script;
			}
		}

		internal IHTMLDOMNode Wrap(HtmlNode node)
		{
			if (node == null)
			{
				return null;
			}
			HTMLDOMNodeClass wrapper;
			if (!nodes.TryGetValue(node, out wrapper))
			{
				wrapper = node.NodeType == HtmlNodeType.Element ? new HTMLElementClass(this, node) : new HTMLDOMNodeClass(this, node);
				nodes[node] = wrapper;
			}
			return wrapper;
		}
	}

	public class HTMLWindowClass : IHTMLWindow2
	{
		private readonly HTMLDocumentClass doc;

		public HTMLWindowClass(HTMLDocumentClass doc)
		{
			this.doc = doc;
			Engine = new Engine();
			Engine.SetValue("window", this);
		}

		internal Engine Engine { get; private set; }

		public IHTMLDocument2 document
		{
			get { return doc; }
		}

		/// <summary>Runs the code in the page's own engine.</summary>
		public object execScript(string code, string language)
		{
			// The language argument is ignored and the value of the code is returned. In Internet
			// Explorer the language picks the script engine, and execScript always returns an
			// empty value.
			return Engine.Evaluate(code).ToObject();
		}

		public void CollectGarbage()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
	}

	public class HTMLDOMNodeClass : IHTMLDOMNode
	{
		protected readonly HTMLDocumentClass doc;
		protected readonly HtmlNode node;

		public HTMLDOMNodeClass(HTMLDocumentClass doc, HtmlNode node)
		{
			this.doc = doc;
			this.node = node;
		}

		public int nodeType
		{
			// Any node that is neither an element nor text reports 8 here, including a document
			// node, which reports 9 in the browser's DOM.
			get { return node.NodeType == HtmlNodeType.Element ? 1 : node.NodeType == HtmlNodeType.Text ? 3 : 8; }
		}

		public string nodeName
		{
			get { return node.NodeType == HtmlNodeType.Element ? node.Name.ToUpperInvariant() : node.Name; }
		}

		public object nodeValue
		{
			get { return node.NodeType == HtmlNodeType.Element ? null : node.InnerText; }
		}

		public IHTMLDOMNode firstChild
		{
			get { return doc.Wrap(node.FirstChild); }
		}

		public IHTMLDOMNode nextSibling
		{
			get { return doc.Wrap(node.NextSibling); }
		}
	}

	public class HTMLElementClass : HTMLDOMNodeClass, IHTMLElement
	{
		public HTMLElementClass(HTMLDocumentClass doc, HtmlNode node) : base(doc, node)
		{
		}

		public string tagName
		{
			get { return nodeName; }
		}

		public string id
		{
			get { return node.GetAttributeValue("id", ""); }
		}

		public string className
		{
			get { return node.GetAttributeValue("class", ""); }
		}

		public string outerHTML
		{
			get { return node.OuterHtml; }
		}

		public object document
		{
			get { return doc; }
		}
	}

	/// <summary>Base of the types built for IHTMLDocument.Script: each built method calls the
	/// page's global function of its own name with its arguments.</summary>
	public class ScriptObject
	{
		private Engine engine;

		public object Call(string name, object[] args)
		{
			return engine.Invoke(name, args).ToObject();
		}

		internal static object Create(Engine engine, IEnumerable<KeyValuePair<string, int>> functions)
		{
			AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("mshtml.Script"), AssemblyBuilderAccess.Run);
			TypeBuilder type = assembly.DefineDynamicModule("Script").DefineType("Script", TypeAttributes.Public, typeof(ScriptObject));
			foreach (KeyValuePair<string, int> function in functions)
			{
				MethodBuilder method = type.DefineMethod(function.Key, MethodAttributes.Public, typeof(object),
					Enumerable.Repeat(typeof(object), function.Value).ToArray());
				ILGenerator il = method.GetILGenerator();
				il.Emit(OpCodes.Ldarg_0);
				il.Emit(OpCodes.Ldstr, function.Key);
				il.Emit(OpCodes.Ldc_I4, function.Value);
				il.Emit(OpCodes.Newarr, typeof(object));
				for (int i = 0; i < function.Value; i++)
				{
					il.Emit(OpCodes.Dup);
					il.Emit(OpCodes.Ldc_I4, i);
					il.Emit(OpCodes.Ldarg, i + 1);
					il.Emit(OpCodes.Stelem_Ref);
				}
				il.Emit(OpCodes.Call, typeof(ScriptObject).GetMethod("Call"));
				il.Emit(OpCodes.Ret);
			}
			ScriptObject script = (ScriptObject)Activator.CreateInstance(type.CreateType());
			script.engine = engine;
			return script;
		}
	}
}
