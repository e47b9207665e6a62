/*
 * Collects COM objects from an HTML DOM tree, or from callers, into a list of
 * JavaScriptMemoryChunk records, each holding the object's IUnknown pointer. AddElement walks a
 * node and all its descendants depth first and records each node once. Clear releases the recorded
 * pointers and empties both lists.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

using mshtml;

namespace Eureka.Lib.Memory
{
	public class JavaScriptMemoryManager
	{
		private ArrayList objects;
		private ArrayList pointers;

		public JavaScriptMemoryManager()
		{
			objects = new ArrayList();
			pointers = new ArrayList();
		}

		public void AddElement([MarshalAs(UnmanagedType.IUnknown)]object obj, bool hook)
		{
			IntPtr pUnk = Marshal.GetIUnknownForObject(obj);
			// GetIUnknownForObject adds a reference, so a node already recorded gives that
			// reference back and is not walked again.
			if(pointers.Contains(pUnk))
			{
				Marshal.Release(pUnk);
				return;
			}
			pointers.Add(pUnk);

			// Analyze object first
			if((obj as IHTMLDOMNode).nodeType == 1)
			{
				IHTMLElement ele = (IHTMLElement)obj;
				objects.Add(
					new JavaScriptMemoryChunk(
						JavaScriptMemoryChunkType.HTMLElement, 
						pUnk, 
						String.Format("{0} (ID: {1}, class: {2})", ele.tagName, ele.id, ele.className)
						)
					);

				// With hook set, each element is passed to the page script's $eureka$hook
				// function, called through reflection on the document's Script object.
				if(hook)
				{
					object[] parameters = new object[1];
					parameters[0] = obj;
					Type script = ((ele.document as IHTMLDocument).Script).GetType();
					script.InvokeMember("$eureka$hook", System.Reflection.BindingFlags.InvokeMethod, 
						null, (ele.document as IHTMLDocument).Script, parameters);
				}
				ele = null;
			}
			else
			{
				objects.Add(
					new JavaScriptMemoryChunk(
						JavaScriptMemoryChunkType.HTMLElement, 
						pUnk, 
						String.Format("{0}: {1}", (obj as IHTMLDOMNode).nodeName, (obj as IHTMLDOMNode).nodeValue)
						)
					);
			}
			
			// Add children
			IHTMLDOMNode childNode = (obj as IHTMLDOMNode).firstChild;
			while(childNode != null)
			{
				AddElement(childNode, hook);
				childNode = childNode.nextSibling;
			}
			childNode = null;
		}

		public void AddObject([MarshalAs(UnmanagedType.IUnknown)]Object obj, string data)
		{
			IntPtr pUnk = Marshal.GetIUnknownForObject(obj);
			objects.Add(new JavaScriptMemoryChunk(JavaScriptMemoryChunkType.ActiveXObject, pUnk, data));
		}

		public int ObjectCount
		{
			get { return objects.Count; }
		}

		public JavaScriptMemoryChunk GetObject(int index)
		{
			return (JavaScriptMemoryChunk)objects[index];
		}

		public void Clear()
		{
			for(int i = 0; i < objects.Count; i++)
			{
				JavaScriptMemoryChunk chunk = GetObject(i);
				// Releases the reference each record took when its pointer was obtained.
				Marshal.Release(chunk.Pointer);
			}
			objects.Clear();
			pointers.Clear();
		}
	}
}
