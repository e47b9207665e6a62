/*
 * Tests the library's JavaScript documenter, its memory manager and its browser list against files
 * in the test data folder. ConsoleTests.Open chooses which pages count as open windows.
 */
using System;
using System.IO;
using System.Xml;
using Eureka.Lib.Core;
using Eureka.Lib.Documentation;
using Eureka.Lib.Interfaces;
using Eureka.Lib.InternetExplorer;
using Eureka.Lib.Memory;
using mshtml;
using Xunit;

namespace Eureka.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Only first.html is opened, and the page's document is reached through the browser object
        /// of instance 0.
        /// </summary>
        private static IHTMLDocument2 FirstDocument()
        {
            ConsoleTests.Open("first.html");
            return (IHTMLDocument2)((SHDocVw.InternetExplorer)new Browser().GetInstances()[0].BrowserObject).Document;
        }

        [Fact]
        public void DocumenterWritesTheFilesDocumentation()
        {
            // The XML nests each documented var, function, class and extension under a file
            // element named after the script. Types and descriptions come from the script's
            // documentation comments.
            XmlDocument xml = new XmlDocumenter().Document(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "shapes.js"));
            XmlNode file = xml.SelectSingleNode("/eurekadoc/file[@name='shapes.js']");
            Assert.Equal("Shapes and helpers.", file.SelectSingleNode("desc").InnerText);
            Assert.Equal("Number", file.SelectSingleNode("var[@name='count']/@type").Value);
            Assert.Equal("How many shapes were made.", file.SelectSingleNode("var[@name='count']/desc").InnerText);
            Assert.Equal("Number", file.SelectSingleNode("function[@name='add']/@type").Value);
            XmlNode point = file.SelectSingleNode("class[@name='Point']");
            Assert.Equal("A point on the plane.", point.SelectSingleNode("desc").InnerText);
            XmlNode constructor = point.SelectSingleNode("function[@constructor='true']");
            Assert.Equal("Number", constructor.SelectSingleNode("param[@name='y']/@type").Value);
            Assert.Equal("Down.", constructor.SelectSingleNode("param[@name='y']").InnerText);
            Assert.Equal("Number", point.SelectSingleNode("function[@name='length']/@type").Value);
            XmlNode make = file.SelectSingleNode("class[@name='Shapes']/function[@name='make']");
            Assert.Equal("Point", make.Attributes["type"].Value);
            Assert.Equal("true", make.Attributes["static"].Value);
            Assert.Equal("String", file.SelectSingleNode("extension[@name='String']/function[@name='repeatTimes']/@type").Value);
            Assert.Equal("Number", file.SelectSingleNode("class[@name='Num']/function[@name='twice']/@type").Value);
            // An extension with an empty name is expected to be left out of the output.
            Assert.Null(file.SelectSingleNode("extension[@name='']"));
            // Plain code with no documentation comments is expected to make the parser throw.
            Assert.Throws<ApplicationException>(() => DocParser.Parse("var x = 1;"));
        }

        [Fact]
        public void MemoryManagerKeepsAChunkForEachNode()
        {
            IHTMLDocument2 doc = FirstDocument();
            JavaScriptMemoryManager manager = new JavaScriptMemoryManager();
            manager.AddElement(doc.body, false);
            // Adding the same body a second time adds no chunks, since the count stays at 6. That
            // is the same count that a single add gives again after Clear.
            manager.AddElement(doc.body, false);
            Assert.Equal(6, manager.ObjectCount);
            // Chunk 0 holds the body's own markup, and chunk 1 holds the main div inside it.
            Assert.Equal(doc.body.outerHTML, manager.GetObject(0).Data);
            Assert.StartsWith("<div id=\"main\" class=\"box\">", manager.GetObject(1).Data);
            Assert.Equal(JavaScriptMemoryChunkType.HTMLElement, manager.GetObject(2).Type);
            Assert.True(manager.GetObject(1).ReferenceCount > 0);

            object activeX = new object();
            manager.AddObject(activeX, "a control");
            // A non-element object is appended after the six node chunks, at index 6, with a
            // reference count of 1.
            Assert.Equal(JavaScriptMemoryChunkType.ActiveXObject, manager.GetObject(6).Type);
            Assert.Equal("a control", manager.GetObject(6).Data);
            Assert.Equal(1, manager.GetObject(6).ReferenceCount);
            manager.Clear();
            Assert.Equal(0, manager.ObjectCount);
            manager.AddElement(doc.body, false);
            Assert.Equal(6, manager.ObjectCount);
        }

        [Fact]
        public void MemoryManagerCallsThePagesHookForEachElement()
        {
            IHTMLDocument2 doc = FirstDocument();
            // When its second argument is true, AddElement calls a page function named
            // $eureka$hook for each element. The order read back is BODY, DIV, B, taken from the
            // value that execScript returns.
            doc.parentWindow.execScript("var seen = []; function $eureka$hook(e) { seen.push(e.tagName); }", "JavaScript");
            new JavaScriptMemoryManager().AddElement(doc.body, true);
            Assert.Equal("BODY,DIV,B", doc.parentWindow.execScript("seen.join()", "JavaScript"));
        }

        [Fact]
        public void BrowserListsOpenWindowsUntilClosed()
        {
            // The page that gets closed has its own file, because the window list keeps window
            // objects in a static table. A window that is closed therefore stays out of the list
            // for the rest of the run.
            ConsoleTests.Open("first.html", "closing.html");
            BrowserInstanceCollection instances = new Browser().GetInstances();
            IBrowserInstance closing = instances[1];
            Assert.Matches("^file:///.*/data/closing.html$", closing.URL);
            Assert.Equal("Closing page", closing.PageTitle);
            Assert.True(closing.GetMemoryUsage() > 0);
            // After Close, a fresh Browser no longer lists that window, leaving only first.html.
            closing.Close();
            instances = new Browser().GetInstances();
            Assert.Single(instances);
            Assert.Equal("First page", instances[0].PageTitle);
        }
    }
}
