using System;
using System.Collections;
using System.IO;

namespace Eureka.Lib.Documentation
{
	public class DocIterator
	{
		private TextReader reader;
		private System.Collections.ArrayList docitems;
		private DocItem docitem;

		public DocIterator(TextReader reader)
		{
			if(reader == null) throw new ArgumentNullException("reader", "Reader cannot be null.");
			this.reader = reader;
			docitems = new ArrayList();
			docitem = null;
		}

		public DocItem Current
		{
			get { return docitem; }
		}

		public bool MoveNext()
		{
			string line;
			while((line = reader.ReadLine()) != null)
			{
				int begin = line.IndexOf("/**");
				if(begin > -1)
				{
					string documentation = line + "\n";
					if(line.IndexOf("*/", begin + 3) == -1)
					{
						while((line = reader.ReadLine()) != null && line.IndexOf("*/") == -1)
						{
							documentation += line + "\n";
						}
						documentation += line + "\n";
					}

					string code = "";
					// Code stops at a blank line or at a line holding ; or {, which is still kept,
					// so "int F(int a," then "int b) {" gives "int F(int a, int b) {".
					while((line = reader.ReadLine()) != null && line.Trim() != "" && line.IndexOf(";") == -1 && line.IndexOf("{") == -1)
					{
						code += StripComments(line.Trim()) + " ";
					}
					if(line != null) code += StripComments(line.Trim());

					docitem = new DocItem(documentation, code);
					return true;
				}
			}
			return false;
		}

		private string StripComments(string line)
		{
			int begin = line.IndexOf("//");
			if(begin > -1)
			{
				line = line.Substring(0, begin);
			}
			return line;
		}
	}
}
