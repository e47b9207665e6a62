/*
 * Records one COM object by its IUnknown pointer, with a kind and a text summary, and can read its
 * live reference count and markup.
 */
using System;
using System.Runtime.InteropServices;

using mshtml;

namespace Eureka.Lib.Memory
{
	public class JavaScriptMemoryChunk
	{
		private JavaScriptMemoryChunkType type;
		private IntPtr pUnk;
		private string data;

		public JavaScriptMemoryChunk(JavaScriptMemoryChunkType type, IntPtr pUnk, string data)
		{
			this.type = type;
			this.pUnk = pUnk;
			this.data = data;
		}

		public JavaScriptMemoryChunkType Type
		{
			get { return type; }
		}

		public IntPtr Pointer
		{
			get { return pUnk; }
		}

		public string Data
		{
			get { return ToString(); }
		}

		public int ReferenceCount
		{
			get
			{
				// AddRef then Release leaves the count unchanged: with 3 references, AddRef makes
				// 4 and Release returns 3.
				Marshal.AddRef(Pointer);
				return Marshal.Release(Pointer);
			}
		}
		
		public override string ToString()
		{
			object obj = Marshal.GetObjectForIUnknown(Pointer);
			// Elements report their live outerHTML, not the summary stored at construction.
			if(type == JavaScriptMemoryChunkType.HTMLElement)
			{
				try
				{
					return (obj as IHTMLElement).outerHTML;
				}
				catch
				{
					return obj.ToString();
				}
			}
			else
			{
				return data;
			}
		}
	}
}
