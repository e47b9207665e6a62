/*
 * Builds documentation XML from commented JavaScript. It reads code and comment pairs from a
 * DocIterator and sorts each pair into a file, class, function, variable or property element by
 * testing its code line against an ordered series of regular expressions. The Document overloads
 * all lead into the reader-based one, which adds one file element under the document root and
 * passes every item to ParseDocItem. DocParser turns comment text into XML, and CopyInfoTo moves
 * that XML into the new element and sets its scope. Class definitions record lastClass and
 * lastClassIsStatic, and later this.x and x: members attach to that class, so members must follow
 * their class in the source. Members whose class cannot be found by name anywhere in the document
 * are dropped.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;

namespace Eureka.Lib.Documentation
{
    /// <summary>
    /// Generates documentation XML from commented JavaScript source.
    /// </summary>
    public class XmlDocumenter
    {
        /// <summary>
        /// Creates a new instance of XmlDocumenter.
        /// </summary>
        public XmlDocumenter()
        {

        }

        /// <summary>
        /// Creates an XML document from a commented JavaScript file.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public XmlDocument Document(string filename)
        {
            // Each call replaces the instance's document with a fresh one whose root element is
            // eurekadoc.
            document = new XmlDocument();
            XmlElement doc = document.CreateElement("eurekadoc");
            document.AppendChild(doc);
            return Document(document, filename);
        }

        /// <summary>
        /// Adds documentation info to the specified XmlDocument parsed from
        /// the specified file.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public XmlDocument Document(XmlDocument document, string filename)
        {
            // The reader is disposed as soon as parsing returns, so the returned document holds no
            // open file.
            using (StreamReader reader = File.OpenText(filename))
            {
                this.document = document;
                return Document(document, reader, filename);
            }
        }

        /// <summary>
        /// Adds documentation info to the specified XmlDocument parsed from
        /// the specified reader.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="reader"></param>
        /// <returns></returns>
        public XmlDocument Document(XmlDocument document, TextReader reader)
        {
            // With an empty file name, Path.GetFileName yields an empty string, so the file
            // element gets an empty name attribute.
            return Document(document, reader, "");
        }

        /// <summary>
        /// Adds documentation info to the specified XmlDocument parsed from
        /// the specified reader.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="reader"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public XmlDocument Document(XmlDocument document, TextReader reader, string filename)
        {
            // The supplied document must already have a root element, because the new file element
            // is appended to DocumentElement. lastClass and lastClassIsStatic are not reset here,
            // so they carry over from any earlier call on the same instance.
            this.document = document;
            iterator = new DocIterator(reader);
            fileNode = document.CreateElement("file");
            fileNode.SetAttribute("name", Path.GetFileName(filename));
            this.document.DocumentElement.AppendChild(fileNode);
            
            // i is the item's position in the stream, and ParseDocItem treats only position 0 as a
            // possible file header.
            int i = 0;
            while(iterator.MoveNext())
            {
                ParseDocItem(iterator.Current, i);
                i++;
            }

            return document;
        }

        /// <summary>
        /// The order of these tests matters because several patterns overlap. "var x = {" also
        /// matches reGlobalVariable, "Foo.prototype = {" also matches reClassDefinition,
        /// "Foo.prototype.bar = function()" and "this.bar = 1" also match the class patterns, and
        /// "a.b = function()" also matches reClassProperty. Each narrower pattern is therefore
        /// tried before the broader one, and items that match no pattern are ignored.
        /// </summary>
        private void ParseDocItem(DocItem item, int index)
        {
            // Only a first item with no code line is taken as file-level documentation. An item
            // with empty code at any other position matches none of the anchored patterns and is
            // skipped.
            if (item.Code == "" && index == 0)
            {
                ParseFileInfo(item);
            }
            else if (Regex.IsMatch(item.Code, reGlobalFunction))
            {
                // A function whose comment carries @class or @constructor becomes a class with a
                // constructor; otherwise it is a plain global function.
                if (IsClass(item))
                {
                    ParseClassDefGlobalFunction(item);
                }
                else
                {
                    ParseGlobalFunction(item);
                }
            }
            else if (Regex.IsMatch(item.Code, reVarClassDefinition))
            {
                ParseClassDefVarSingleton(item);
            }
            else if (Regex.IsMatch(item.Code, reVarNewClassDefinition))
            {
                ParseClassDefVarNewSingleton(item);
            }
            else if (Regex.IsMatch(item.Code, reGlobalVariable))
            {
                ParseGlobalVariable(item);
            }
            else if (Regex.IsMatch(item.Code, rePrototypeClassDefinition))
            {
                ParseClassDefPrototype(item);
            }
            else if (Regex.IsMatch(item.Code, reClassDefinition))
            {
                ParseClassDefSingleton(item);
            }
            else if (Regex.IsMatch(item.Code, reNewClassDefinition))
            {
                ParseClassDefNewSingleton(item);
            }
            else if (Regex.IsMatch(item.Code, reObjectMethod))
            {
                ParseObjectMethod(item);
            }
            else if (Regex.IsMatch(item.Code, reInlineObjectMethod))
            {
                ParseInlineObjectMethod(item);
            }
            else if (Regex.IsMatch(item.Code, reObjectProperty))
            {
                ParseObjectProperty(item);
            }
            else if (Regex.IsMatch(item.Code, reInlineObjectProperty))
            {
                ParseInlineObjectProperty(item);
            }
            else if (Regex.IsMatch(item.Code, reClassMethod))
            {
                // A dotted assignment of a function, such as "A.B = function()", is a nested class
                // when tagged, and a static method otherwise.
                if (IsClass(item))
                {
                    ParseNestedClassDef(item);
                }
                else
                {
                    ParseClassMethod(item);
                }
            }
            else if (Regex.IsMatch(item.Code, reLiteralClassMethod))
            {
                ParseLiteralClassMethod(item);
            }
            else if (Regex.IsMatch(item.Code, reClassProperty))
            {
                ParseClassProperty(item);
            }
            else if (Regex.IsMatch(item.Code, reLiteralClassProperty))
            {
                ParseLiteralClassProperty(item);
            }
        }

        /// <summary>
        /// The file element takes the parsed text but no scope attribute, because CopyInfoTo always
        /// sets scope and it is removed right after.
        /// </summary>
        private void ParseFileInfo(DocItem item)
        {
            XmlDocument doc = DocParser.Parse(item.Documentation);
            CopyInfoTo(doc, fileNode);
            fileNode.RemoveAttribute("scope");
        }

        /// <summary>
        /// The patterns below are built by string concatenation, so group numbers in the composite
        /// patterns depend on which pieces add groups. reIdentifier, reEmbeddedIdentifier and
        /// reDocIdentifier add none.
        /// </summary>
        private const string reEquals = @"\s*=\s*";
        private const string reIdentifier = @"[$_a-zA-Z][$_a-z0-9A-Z]*";
        private const string reEmbeddedIdentifier = @"(?:" + reIdentifier + @")(?:\." + reIdentifier + @")*";
        private const string reDocIdentifier = @"/\*\:\s*" + reEmbeddedIdentifier + @"\s*\*/";
        private const string reFunctionArg = reIdentifier + @"\s*(?:" + reDocIdentifier + @")?";
        private const string reFunctionArgs = @"(" + reFunctionArg + @")(\,\s*" + reFunctionArg + @")*";
        private const string reFunction = @"function(\s+" + reIdentifier + @")?\s*\((?:" + reFunctionArgs + @")?\s*\)\s*(" + reDocIdentifier + @")?";
        
        /// <summary>
        /// In each pattern passed to GetLastDataType, the optional type annotation is the last
        /// group.
        /// </summary>
        private const string reGlobalVariable = @"^var\s+(" + reIdentifier + @")\s*(" + reDocIdentifier + @")?" + reEquals;
        private const string reGlobalFunction = @"^" + reFunction;
        private const string reClassDefinition = @"^(" + reEmbeddedIdentifier + @")" + reEquals + @"\{";
        private const string reNewClassDefinition = @"^(" + reEmbeddedIdentifier + @")" + reEquals + @"new\s+" + reFunction;
        /// <summary>
        /// Captures the owner name that comes before ".prototype".
        /// </summary>
        private const string rePrototypeClassDefinition = @"^(" + reEmbeddedIdentifier + @"?)\.prototype" + reEquals + @"\{";
        private const string reVarClassDefinition = @"^var\s+(" + reIdentifier + @")" + reEquals + @"\{";
        private const string reVarNewClassDefinition = @"^var\s+(" + reIdentifier + @")" + reEquals + @"new\s+" + reFunction;
        private const string reClassMethod = @"^(" + reEmbeddedIdentifier + @")" + reEquals + reFunction;
        private const string reLiteralClassMethod = @"^(" + reIdentifier + @")\s*:\s*" + reFunction;
        private const string reClassProperty = @"^(" + reEmbeddedIdentifier + @")\s*(" + reDocIdentifier + @")?" + reEquals;
        private const string reLiteralClassProperty = @"^(" + reIdentifier + @")\s*(" + reDocIdentifier + @")?\s*:\s*";
        private const string reObjectMethod = @"^(" + reEmbeddedIdentifier + @"?)\.prototype\.(" + reIdentifier + @")" + reEquals + reFunction;
        private const string reInlineObjectMethod = @"^this\.(" + reIdentifier + @")" + reEquals + reFunction;
        private const string reObjectProperty = @"^(" + reEmbeddedIdentifier + @")?\.prototype\.(" + reIdentifier + @")\s*(" + reDocIdentifier + @")?" + reEquals;
        private const string reInlineObjectProperty = @"^this\.(" + reIdentifier + @")\s*(" + reDocIdentifier + @")?" + reEquals;

        private DocIterator iterator;
        /// <summary>
        /// Name of the class most recently defined, or reopened through a prototype block. Later
        /// this.x and x: members attach to it.
        /// </summary>
        private string lastClass;
        /// <summary>
        /// True after object-literal, var or new-function singletons, whose later this.x and x:
        /// members are then marked static.
        /// </summary>
        private bool lastClassIsStatic = false;
        /// <summary>
        /// The leading and trailing pipes let GetClassNode test whole names. "Array" is found as
        /// "|Array|", while "Arr" searched as "|Arr|" is not.
        /// </summary>
        private const string nativeClasses = @"|Object|Array|String|Number|Boolean|Function|RegExp|";
        private XmlDocument document;
        private XmlElement fileNode;

        private void ParseGlobalFunction(DocItem item)
        {
            Match match = Regex.Match(item.Code, reGlobalFunction);
            // Group 1 holds the name with its leading whitespace, hence the Trim. An anonymous
            // function gives an empty name.
            string name = match.Groups[1].Value.Trim();
            string dataType = GetLastDataType(match, "void");
            fileNode.AppendChild(CreateFunctionNode(item, name, dataType));
        }

        private void ParseGlobalVariable(DocItem item)
        {
            Match match = Regex.Match(item.Code, reGlobalVariable);
            string name = match.Groups[1].Value.Trim();
            string dataType = GetLastDataType(match, "Object");
            XmlElement varNode = document.CreateElement("var");
            varNode.SetAttribute("name", name);
            varNode.SetAttribute("type", dataType);
            XmlDocument d = DocParser.Parse(item.Documentation);
            CopyInfoTo(d, varNode);
            fileNode.AppendChild(varNode);
        }

        private void ParseObjectMethod(DocItem item)
        {
            Match match = Regex.Match(item.Code, reObjectMethod);
            // Group 2 is the method name and group 1 the owner, so "Foo.prototype.bar =
            // function()" gives method bar on Foo.
            string name = match.Groups[2].Value.Trim();
            string className = match.Groups[1].Value.Trim();
            string dataType = GetLastDataType(match, "void");
            XmlElement methodNode = CreateFunctionNode(item, name, dataType);
            XmlNode classNode = GetClassNode(className);
            // If no class or native extension of that name exists, the method is dropped without
            // error.
            if (classNode != null)
            {
                classNode.AppendChild(methodNode);
            }
        }

        private void ParseInlineObjectMethod(DocItem item)
        {
            Match match = Regex.Match(item.Code, reInlineObjectMethod);
            string name = match.Groups[1].Value.Trim();
            string dataType = GetLastDataType(match, "void");
            XmlElement methodNode = CreateFunctionNode(item, name, dataType);
            // Methods assigned through this. after a singleton definition are static; after a
            // constructor or prototype block they are instance methods.
            if (lastClassIsStatic)
            {
                methodNode.SetAttribute("static", "true");
            }
            XmlNode classNode = GetClassNode(lastClass);
            if (classNode != null)
            {
                classNode.AppendChild(methodNode);
            }
        }

        private void ParseClassMethod(DocItem item)
        {
            Match match = Regex.Match(item.Code, reClassMethod);
            string fullname = match.Groups[1].Value.Trim();
            // Splits at the last dot, so "A.B.c" gives method c on class A.B. With no dot, the
            // whole name is the method and the class name is empty, because Math.Max turns -1 into
            // 0.
            string name = fullname.Substring(fullname.LastIndexOf(".") + 1);
            string className = fullname.Substring(0, Math.Max(fullname.LastIndexOf("."), 0));
            
            string dataType = GetLastDataType(match, "void");
            XmlElement methodNode = CreateFunctionNode(item, name, dataType);
            // Methods assigned directly on a dotted name are always static.
            methodNode.SetAttribute("static", "true");
            XmlNode classNode = GetClassNode(className);
            if (classNode != null)
            {
                classNode.AppendChild(methodNode);
            }
        }

        private void ParseLiteralClassMethod(DocItem item)
        {
            Match match = Regex.Match(item.Code, reLiteralClassMethod);
            string name = match.Groups[1].Value.Trim();
            string dataType = GetLastDataType(match, "void");
            XmlElement methodNode = CreateFunctionNode(item, name, dataType);
            // Members written as "name: function()" take their class and static flag from the last
            // definition seen.
            if (lastClassIsStatic)
            {
                methodNode.SetAttribute("static", "true");
            }
            XmlNode classNode = GetClassNode(lastClass);
            if (classNode != null)
            {
                classNode.AppendChild(methodNode);
            }
        }

        private void ParseObjectProperty(DocItem item)
        {
            Match match = Regex.Match(item.Code, reObjectProperty);
            string name = match.Groups[2].Value.Trim();
            string className = match.Groups[1].Value.Trim();
            string dataType = GetLastDataType(match, "Object");
            XmlElement propertyNode = CreatePropertyNode(item, name, dataType);
            XmlNode classNode = GetClassNode(className);
            if (classNode != null)
            {
                classNode.AppendChild(propertyNode);
            }
        }

        private void ParseInlineObjectProperty(DocItem item)
        {
            Match match = Regex.Match(item.Code, reInlineObjectProperty);
            string name = match.Groups[1].Value.Trim();
            string dataType = GetLastDataType(match, "Object");
            XmlElement propertyNode = CreatePropertyNode(item, name, dataType);
            // A this. property follows the same static rule as a this. method.
            if (lastClassIsStatic)
            {
                propertyNode.SetAttribute("static", "true");
            }
            XmlNode classNode = GetClassNode(lastClass);
            if (classNode != null)
            {
                classNode.AppendChild(propertyNode);
            }
        }

        private void ParseClassProperty(DocItem item)
        {
            Match match = Regex.Match(item.Code, reClassProperty);
            string fullname = match.Groups[1].Value.Trim();
            // Uses the same last-dot split as ParseClassMethod, so "Foo.count = 0" gives static
            // property count on Foo.
            string className = fullname.Substring(0, Math.Max(fullname.LastIndexOf("."), 0));
            string name = fullname.Substring(fullname.LastIndexOf(".") + 1);
            
            string dataType = GetLastDataType(match, "Object");
            XmlElement methodNode = CreatePropertyNode(item, name, dataType);
            methodNode.SetAttribute("static", "true");
            XmlNode classNode = GetClassNode(className);
            if (classNode != null)
            {
                classNode.AppendChild(methodNode);
            }
        }

        private void ParseLiteralClassProperty(DocItem item)
        {
            Match match = Regex.Match(item.Code, reLiteralClassProperty);
            string name = match.Groups[1].Value.Trim();
            string dataType = GetLastDataType(match, "Object");
            XmlElement propertyNode = CreatePropertyNode(item, name, dataType);
            if (lastClassIsStatic)
            {
                propertyNode.SetAttribute("static", "true");
            }
            XmlNode classNode = GetClassNode(lastClass);
            if (classNode != null)
            {
                classNode.AppendChild(propertyNode);
            }
        }

        private void ParseClassDefSingleton(DocItem item)
        {
            CreateClassNode(item, reClassDefinition, false);
            // Set after CreateClassNode so that the literal members that follow are static.
            lastClassIsStatic = true;
        }

        private void ParseClassDefPrototype(DocItem item)
        {
            Match match = Regex.Match(item.Code, rePrototypeClassDefinition);
            // Reopens a class for prototype members without creating a node, so the class must
            // already exist in the document for its members to be kept.
            lastClass = match.Groups[1].Value.Trim();
            lastClassIsStatic = false;
        }

        private void ParseClassDefNewSingleton(DocItem item)
        {
            CreateClassNode(item, reNewClassDefinition, false);
            lastClassIsStatic = true;
        }

        private void ParseClassDefGlobalFunction(DocItem item)
        {
            // Constructor-function classes get a constructor node, and their members are instance
            // members.
            CreateClassNode(item, reGlobalFunction, true);
            lastClassIsStatic = false;
        }

        private void ParseNestedClassDef(DocItem item)
        {
            // Uses the full dotted name, such as "A.B", as the class name.
            CreateClassNode(item, reClassMethod, true);
            lastClassIsStatic = false;
        }

        private void ParseClassDefVarSingleton(DocItem item)
        {
            CreateClassNode(item, reVarClassDefinition, false);
            lastClassIsStatic = true;
        }

        private void ParseClassDefVarNewSingleton(DocItem item)
        {
            CreateClassNode(item, reVarNewClassDefinition, false);
            lastClassIsStatic = true;
        }

        /// <summary>
        /// A private element anywhere in the parsed comment marks the target private and is removed
        /// so it is not copied; otherwise the scope is public.
        /// </summary>
        private void CopyInfoTo(XmlDocument doc, XmlElement target)
        {
            XmlNode privateNode = doc.SelectSingleNode("//private");
            if (privateNode != null)
            {
                target.SetAttribute("scope", "private");
                privateNode.ParentNode.RemoveChild(privateNode);
            }
            else
            {
                target.SetAttribute("scope", "public");
            }

            // Each child is detached from the parsed document before it is imported, so the loop
            // ends once the root is empty. ImportNode is needed because the nodes belong to a
            // different XmlDocument than the target.
            while (doc.DocumentElement.FirstChild != null)
            {
                XmlNode n = doc.DocumentElement.RemoveChild(doc.DocumentElement.FirstChild);
                n = target.OwnerDocument.ImportNode(n, true);
                target.AppendChild(n);
            }
        }

        private bool IsClass(DocItem item)
        {
            // A plain substring test, so either tag can appear anywhere in the comment text.
            return item.Documentation.IndexOf("@class") > -1 || item.Documentation.IndexOf("@constructor") > -1;
        }

        private XmlElement CreateClassNode(DocItem item, string pattern, bool useConstructor)
        {
            // Group 1 of every pattern passed here holds the class name.
            Match match = Regex.Match(item.Code, pattern);
            lastClass = match.Groups[1].Value.Trim();
            XmlElement classNode = document.CreateElement("class");
            classNode.SetAttribute("name", lastClass);
            fileNode.AppendChild(classNode);
            if (useConstructor)
            {
                // The constructor is a function named after the class and typed as it. The
                // comment's description moves to the class and is replaced by a generated one,
                // such as "Creates a new instance of Point.".
                XmlElement fnNode = CreateFunctionNode(item, lastClass, lastClass);
                fnNode.SetAttribute("constructor", "true");
                XmlElement descNode = fnNode.GetElementsByTagName("desc").Item(0) as XmlElement;
                XmlElement descNodeTemp = document.CreateElement("desc");
                descNodeTemp.InnerText = descNode.InnerText;
                classNode.AppendChild(descNodeTemp);
                descNode.InnerText = string.Format("Creates a new instance of {0}.", lastClass);
                // Appending the existing extends node moves it from the constructor to the class.
                XmlNode extendsNode = fnNode.SelectSingleNode("extends");
                if (extendsNode != null)
                {
                    classNode.AppendChild(extendsNode);
                }
                // GetElementsByTagName returns a live list, so removing its first entry shrinks
                // the list until no class elements remain.
                XmlNodeList innerClassNodes = fnNode.GetElementsByTagName("class");
                while (innerClassNodes.Count > 0)
                {
                    fnNode.RemoveChild(innerClassNodes[0]);
                }
                classNode.AppendChild(fnNode);
            }
            else
            {
                // Singleton classes take the comment's content directly, without any class
                // elements.
                XmlDocument d = DocParser.Parse(item.Documentation);
                CopyInfoTo(d, classNode);
                XmlNodeList innerClassNodes = classNode.GetElementsByTagName("class");
                while (innerClassNodes.Count > 0)
                {
                    classNode.RemoveChild(innerClassNodes[0]);
                }
            }
            return classNode;
        }

        private XmlElement CreateFunctionNode(DocItem item, string name, string dataType)
        {
            XmlElement fnNode = document.CreateElement("function");
            fnNode.SetAttribute("name", name);
            fnNode.SetAttribute("type", dataType);
            XmlDocument d = DocParser.Parse(item.Documentation);
            CopyInfoTo(d, fnNode);
            XmlNodeList paramNodes = fnNode.GetElementsByTagName("param");
            for (int i = 0; i < paramNodes.Count; i++)
            {
                XmlElement paramNode = paramNodes[i] as XmlElement;
                Match match = Regex.Match(item.Code, @"(?<![$\w])" + Regex.Escape(paramNode.GetAttribute("name")) + @"\s*(" + reDocIdentifier + @")");
                if (match.Success)
                {
                    paramNode.SetAttribute("type", Regex.Replace(match.Groups[1].Value.Trim(), @"/\*:\s*(.+?)\s*\*/", "$1"));
                }
                else
                {
                    // Parameters with no annotation in the code default to Object.
                    paramNode.SetAttribute("type", "Object");
                }
            }
            return fnNode;
        }

        private XmlElement CreatePropertyNode(DocItem item, string name, string dataType)
        {
            XmlElement propNode = document.CreateElement("property");
            propNode.SetAttribute("name", name);
            propNode.SetAttribute("type", dataType);
            XmlDocument d = DocParser.Parse(item.Documentation);
            CopyInfoTo(d, propNode);
            return propNode;
        }

        private XmlElement CreateExtensionNode(string name)
        {
            XmlElement extNode = document.CreateElement("extension");
            extNode.SetAttribute("name", name);
            return extNode;
        }

        private XmlNode GetClassNode(string name)
        {
            // Native types are documented as extension elements. The element is created under the
            // current file the first time and then reused across the whole document, so members
            // that later files add to Array go to the first file's extension.
            if (nativeClasses.IndexOf("|" + name + "|") > -1)
            {
                XmlNode extNode = document.SelectSingleNode("//extension[@name='" + name + "']");
                if (extNode != null)
                {
                    return extNode;
                }

                return fileNode.AppendChild(CreateExtensionNode(name));
            }
            else
            {
                // Searches the whole document, so a class defined in an earlier file can receive
                // members. Returns null when no class has that name.
                return document.SelectSingleNode("//class[@name='" + name + "']");
            }
        }

        private string GetLastDataType(Match match, string defaultDataType)
        {
            if (Regex.IsMatch(match.Groups[match.Groups.Count-1].Value, reDocIdentifier))
            {
                return Regex.Replace(match.Groups[match.Groups.Count - 1].Value, @"/\*:\s*(.+?)\s*\*/", "$1");
            }

            return defaultDataType;
        }
    }
}
