using System;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;

namespace Eureka.Lib.Documentation
{
	public class DocParser
	{
		private const string reDocBegin			= @"^\s*/\*\*.*$";
		private const string reDocText			= @"^\s*\*\s*?([^@].*)$";
		private const string reDocItem			= @"^\s*\*\s*@([^\s]*)\s*?(.*)$";
		private const string reDocItemWithName	= @"^\s*\*\s*@(param|throws)\s+(\S*)\s*?(.*)$";
		private const string reDocItemWithOutDesc = @"^\s*\*\s*@(\S+)\s*$";
		private const string reDocEnd			= @"^\s*\*/$";
		private const string reDocOneLine		= @"^\s*/\*\*(.*)\*/\s*$";

		public DocParser()
		{
		}

		public static XmlDocument Parse(string code)
		{
			return Parse(new System.IO.StringReader(code));
		}

		public static XmlDocument Parse(TextReader reader)
		{
			XmlDocument xmldoc = new XmlDocument();
			XmlElement xmldocitem = xmldoc.CreateElement("doc");
			xmldoc.AppendChild(xmldocitem);
			XmlElement xmlelement = xmldoc.CreateElement("desc");
			xmldocitem.AppendChild(xmlelement);
			XmlElement current = xmlelement;

			string line = reader.ReadLine();
			if(line != null && Regex.IsMatch(line, reDocBegin))
			{
				if(Regex.IsMatch(line, reDocOneLine))
				{
					xmlelement.InnerText = Regex.Match(line, reDocOneLine).Groups[1].Value.Trim();
				}
				while((line = reader.ReadLine()) != null)
				{
					if(Regex.IsMatch(line, reDocEnd))
					{
						break;
					}
					else if(Regex.IsMatch(line, reDocItemWithName))
					{
						// This test comes before the general tag pattern, which also matches
						// @param and @throws lines but would keep the name inside the element
						// text.
						Match match = Regex.Match(line, reDocItemWithName);
						string itemName = match.Groups[1].Value.Trim();
						string itemRealName = match.Groups[2].Value.Trim();
						string itemContent = match.Groups[3].Value.Trim();

						current = xmldoc.CreateElement(itemName);
						current.InnerText = itemContent;
						current.SetAttribute("name", itemRealName);
						xmldocitem.AppendChild(current);
					}
					else if(Regex.IsMatch(line, reDocItem))
					{
						Match match = Regex.Match(line, reDocItem);
						string itemName = match.Groups[1].Value.Trim();
						string itemContent = match.Groups[2].Value.Trim();

						current = xmldoc.CreateElement(itemName);
						current.InnerText = itemContent;
						xmldocitem.AppendChild(current);
					}
					else if(Regex.IsMatch(line, reDocItemWithOutDesc))
					{
						Match match = Regex.Match(line, reDocItemWithOutDesc);
						string itemName = match.Groups[1].Value.Trim();

						current = xmldoc.CreateElement(itemName);
						xmldocitem.AppendChild(current);
					}
					else if(Regex.IsMatch(line, reDocText))
					{
						Match match = Regex.Match(line, reDocText);
						// Continuation text joins the current element with a single space, so an
						// empty element takes the text with no leading space.
						if(current.InnerText.Length > 0) current.InnerText += " ";
						current.InnerText += match.Groups[1].Value.Trim();
					}
				}

				

				return xmldoc;
			}
			else
			{
				throw new ApplicationException("Invalid documentation string.");
			}
		}
	}
}
