/*
 * Drives the console against HTML test pages that stand in for open browser windows. Some tests go
 * through CommandEvaluator and one runs the program's Main, and each test checks the reply text
 * against the program's own resource strings. Open writes the SHELLWINDOWS variable that the shell
 * window list reads, so a test calls it before attaching or listing windows. That variable and the
 * redirected console streams are shared by the whole process, which is why parallel test runs are
 * turned off for the assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Eureka.Console;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Eureka.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Loaded by name, so Main and the Timer type can be reached by reflection and by type name
        /// from both test classes.
        /// </summary>
        internal static readonly Assembly Program = Assembly.Load("Eureka");
        /// <summary>
        /// Expected messages are read from the program's resource set rather than written out here,
        /// so the tests follow any change to the wording.
        /// </summary>
        private readonly ResourceManager rm = new ResourceManager("Eureka.Resources", Program);

        /// <summary>Names the test pages as the open windows.</summary>
        internal static void Open(params string[] pages)
        {
            // Each page resolves to the data folder next to the test binaries. The paths are
            // joined with ':' because that is the separator the window list splits on, and calling
            // Open with no pages leaves an empty list with no windows.
            string[] paths = Array.ConvertAll(pages, p => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", p));
            Environment.SetEnvironmentVariable("SHELLWINDOWS", string.Join(":", paths));
        }

        /// <summary>
        /// With no argument the command is a bare "#attach", which the tests below show attaches
        /// window 0.
        /// </summary>
        private CommandEvaluator Attached(string command = "#attach")
        {
            CommandEvaluator eval = new CommandEvaluator(rm);
            Assert.Equal("Attached.", eval.Eval(command));
            return eval;
        }

        [Fact]
        public void MainEvaluatesEachLineUntilQuit()
        {
            Open("first.html");
            TextReader stdin = System.Console.In;
            TextWriter stdout = System.Console.Out;
            StringWriter output = new StringWriter();
            // The "1+2" line comes after "#quit", so it must never be evaluated; the last
            // assertion checks this.
            System.Console.SetIn(new StringReader("#attach\ndocument.title\n#quit\n1+2\n"));
            System.Console.SetOut(output);
            try
            {
                // Main is private and static, so it is found through reflection. The finally block
                // puts the real console streams back even if Main throws, so later tests do not
                // write into this buffer.
                Program.GetType("Eureka.Eureka").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                System.Console.SetIn(stdin);
                System.Console.SetOut(stdout);
            }
            string text = output.ToString();
            Assert.StartsWith(rm.GetString("Console.Preamble"), text);
            Assert.Contains("eureka> Attached.", text);
            Assert.Contains("eureka> \"First page\"", text);
            // Only the text after the title's output is searched, because a "3" there could only
            // come from evaluating the line that follows "#quit".
            Assert.DoesNotContain("3", text.Substring(text.IndexOf("First page")));
        }

        [Fact]
        public void ScriptLinesNeedAnAttachedWindow()
        {
            Open("first.html");
            CommandEvaluator eval = new CommandEvaluator(rm);
            // Script lines before any attach give an "Error: " reply, while an empty line gives an
            // empty reply.
            Assert.StartsWith("Error: ", eval.Eval("1+2"));
            Assert.Equal("", eval.Eval(""));
            eval = Attached();
            Assert.Equal("3", eval.Eval("1+2"));
            Assert.Equal("\"First page\"", eval.Eval("document.title"));
            // Strings come back quoted and null comes back as the bare word, as shown by "\"First
            // page\"" against "null".
            Assert.Equal("null", eval.Eval("null"));
            Assert.StartsWith("Error: ", eval.Eval("nothing.here"));
        }

        [Fact]
        public void AttachTakesTheWindowNumber()
        {
            Open("first.html", "second.html");
            // Window numbers count from zero, so "#attach 1" reaches second.html.
            Assert.Equal("\"Second page\"", Attached("#attach 1").Eval("document.title"));
            CommandEvaluator eval = Attached();
            Assert.Equal("\"First page\"", eval.Eval("document.title"));
            // With two windows, index 2 is out of range. Both that and a non-numeric index fail
            // without dropping the window that is already attached, as the last line confirms.
            Assert.Equal("Error: " + rm.GetString("Exception.InvalidInstance"), eval.Eval("#attach 2"));
            Assert.StartsWith("Error: ", eval.Eval("#attach one"));
            Assert.Equal("\"First page\"", eval.Eval("document.title"));
        }

        [Fact]
        public void DetachLeavesTheWindow()
        {
            Open("first.html");
            CommandEvaluator eval = Attached();
            Assert.Equal("Detached.", eval.Eval("#detach"));
            Assert.StartsWith("Error: ", eval.Eval("document.title"));
            // Unlike the "Error: " replies for script lines, "#memory" with no window attached
            // returns the resource message on its own, without a prefix.
            Assert.Equal(rm.GetString("Exception.NotAttached"), eval.Eval("#memory"));
        }

        [Fact]
        public void InstancesListsTheOpenWindows()
        {
            Open("first.html", "second.html");
            CommandEvaluator eval = new CommandEvaluator(rm);
            string[] lines = eval.Eval("#instances").Split('\n');
            // Each window is listed as its index, its quoted title and its file URL in
            // parentheses, one window per line.
            Assert.Matches("^0: \"First page\" \\(file:///.*/data/first.html\\)$", lines[0]);
            Assert.Matches("^1: \"Second page\" \\(file:///.*/data/second.html\\)$", lines[1]);
            // Emptying the window list changes the next "#instances" reply to the no-instances
            // message.
            Open();
            Assert.Equal(rm.GetString("Message.NoInstances"), eval.Eval("#instances"));
        }

        [Fact]
        public void MemoryAnswersInKilobytes()
        {
            Open("first.html");
            Assert.Equal(rm.GetString("Exception.NotAttached"), new CommandEvaluator(rm).Eval("#memory"));
            Match memory = Regex.Match(Attached().Eval("#memory"), "^(\\d+) KB$");
            Assert.True(memory.Success);
            Assert.True(int.Parse(memory.Groups[1].Value) > 0);
        }

        [Fact]
        public void InspectShowsWhatTheExpressionIs()
        {
            Open("first.html");
            CommandEvaluator eval = Attached();
            string members = eval.Eval("#inspect document");
            Assert.Contains("title: \"First page\"", members);
            // Members appear as "name: value", with an object value shown as "[object]".
            // Inspecting a plain value gives the value itself, and giving no expression gives the
            // no-object message.
            Assert.Contains("body: [object]", members);
            Assert.Equal("\"First page\"", eval.Eval("#inspect document.title"));
            Assert.Equal(rm.GetString("Message.NoObject"), eval.Eval("#inspect"));
        }

        [Fact]
        public void LeakTestReportsTheAverageGrowth()
        {
            Open("first.html");
            CommandEvaluator eval = new CommandEvaluator(rm);
            Assert.Equal(rm.GetString("Exception.NotAttached"), eval.Eval("#leaktest"));
            eval.Eval("#attach");
            // With one window, the result is a single line that gives the average growth with two
            // decimals.
            Assert.Matches("^(No leaks|Leaks detected): average growth \\d+\\.\\d\\d KB per refresh\\.$", eval.Eval("#leaktest"));
            Open("first.html", "second.html");
            // Once a second window is open, a second line adds the multiple-instances warning,
            // formatted with the count 2.
            string[] lines = eval.Eval("#leaktest").Split('\n');
            Assert.Equal(2, lines.Length);
            Assert.Equal(string.Format(rm.GetString("Message.LeaksMultipleInstances"), 2), lines[1]);
        }

        [Fact]
        public void TimeGivesResultAndMilliseconds()
        {
            Open("first.html");
            CommandEvaluator eval = Attached();
            // The reply is a result line and a time line in whole milliseconds, joined by the
            // platform's newline.
            Assert.Matches("^Result: 3" + Environment.NewLine + "Time: \\d+ms$", eval.Eval("#time 1+2"));
            Assert.Equal(rm.GetString("Message.NoCode"), eval.Eval("#time"));

            Eureka.Lib.Util.Timer timer = new Eureka.Lib.Util.Timer();
            timer.Start();
            timer.Stop();
            System.Threading.Thread.Sleep(50);
            // The elapsed value stays below 20 even though 50 ms pass after Stop, which shows a
            // stopped timer no longer counts.
            Assert.True(timer.Elapsed < 20, "a stopped timer keeps its time");
        }

        [Fact]
        public void HelpListsCommandsAndTopics()
        {
            CommandEvaluator eval = new CommandEvaluator(rm);
            string help = eval.Eval("#help");
            foreach (string command in new[] { "Attach", "Detach", "Instances", "Memory", "Inspect", "LeakTest", "Time", "Help", "Quit" })
            {
                string name = rm.GetString("Command." + command);
                Assert.Contains(name, help);
                // Each command also works as a help topic, given as its name without the first
                // character, and the topic's reply starts with the full name.
                Assert.StartsWith(name, eval.Eval("#help " + name.Substring(1)));
            }
            Assert.Equal(rm.GetString("Message.NotAValidHelpTopic"), eval.Eval("#help nothing"));
        }
    }
}
