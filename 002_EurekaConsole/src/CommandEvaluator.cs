/*
 * Decides for each line of user input whether it is a console command or script, runs it, and
 * returns the text to print. Lines that start with the Command.Prefix resource go to
 * EvalEurekaCommand, which splits off a parameter and sends the command to the handler for attach,
 * detach, instances, memory, inspect, leak test, timing or help. Any other non-empty line runs
 * through the wrapped evaluator. Attaching stores the chosen browser instance and gives its
 * document's window to the evaluator; the memory and leak commands need that stored instance.
 * Exceptions thrown by handlers are caught at dispatch and returned as Exception.Head plus the
 * message.
 */
using System;
using System.Text;
using System.Resources;

using mshtml;
using SHDocVw;

using Eureka.Lib.Core;
using Eureka.Lib.Interfaces;
using Eureka.Lib.InternetExplorer;

namespace Eureka.Console
{
    /// <summary>
    /// Accepts commands from the user and evaluates them.
    /// </summary>
    public class CommandEvaluator
    {
        /// <summary>
        /// The resource manager for our application.
        /// </summary>
        private ResourceManager rm = null;
        /// <summary>
        /// Our evaluation engine.
        /// </summary>
        private JavaScriptEvaluator evaluator;
        /// <summary>
        /// Provides us access to the browsers in the system.
        /// </summary>
        private Browser browser;
        /// <summary>
        /// Our current browser instance.
        /// </summary>
        private IBrowserInstance browserInstance;

        /// <summary>
        /// Constructor. Initializes our resource manager and our
        /// internal evaluation engine and browser collection.
        /// </summary>
        /// <param name="rm">Resource manager to use.</param>
        public CommandEvaluator(ResourceManager rm)
        {
            this.rm = rm;
            // One evaluator lasts for the whole session; attaching and detaching only swap its
            // window.
            evaluator = new JavaScriptEvaluator(rm);
            browser = new Browser();
            // Null means not attached, and GetMemoryUsage and RunLeakTest check for it before
            // doing anything.
            browserInstance = null;
        }

        /// <summary>
        /// Evaluate some input and return valid output, sniffing to see whether
        /// it is a command or code and processing as appropriate.
        /// </summary>
        /// <param name="command">The command to evaluate.</param>
        /// <returns>The output of the command.</returns>
        public string Eval(string command)
        {
            // If it's a command we'll run it
            if (command.StartsWith(rm.GetString("Command.Prefix")))
            {
                // Commands are recognised before the empty check; command must not be null, since
                // StartsWith is called on it.
                return EvalEurekaCommand(command);
            }
            // If it's just an empty string ignore it
            if (!command.Equals(""))
            {
                // Otherwise evaluate it
                object o = evaluator.Eval(command);
                // Make sure the return isn't null
                if (o != null)
                {
                    // Results are converted with ToString, so an error string returned by the
                    // evaluator is printed the same way as a value.
                    return o.ToString();
                }
                // Otherwise return it's null the word "null"
                else
                {
                    // A null result prints as the word null rather than as nothing.
                    return "null";
                }
            }
            // Empty input returns an empty string without calling the evaluator.
            return "";
        }

        /// <summary>
        /// Attach to a given browser instance using parameter input if available.
        /// 0 if not available.
        /// </summary>
        /// <param name="param">Parameter for attach command.</param>
        /// <returns>Results message to print to user.</returns>
        private string AttachToInstance(string param)
        {
            // First ensure that the instance we're attaching to is
            // actually integer because we'll use that to find it
            int index = 0;
            // An empty parameter selects instance 0; a non-numeric one makes int.Parse throw
            // FormatException, which EvalEurekaCommand turns into an error message.
            if (!param.Equals(""))
                index = int.Parse(param);
            return AttachToInstance(index);
        }

        /// <summary>
        /// Attach to a specific instance of the browser by index in the browser collection.
        /// </summary>
        /// <param name="index">Index of the browser instance we want to work with.</param>
        /// <returns>Results message to display to user.</returns>
        private string AttachToInstance(int index)
        {
            // Grab all the browser instances and see if it's one we have
            BrowserInstanceCollection instances = browser.GetInstances();
            // Valid indexes run from 0 to Count - 1, so with three open windows either 3 or -1
            // raises Exception.InvalidInstance; the list is fetched again on each attach, so an
            // index refers to the order GetInstances returns at that moment.
            if (index < 0 || index >= instances.Count)
            {
                throw new ApplicationException(rm.GetString("Exception.InvalidInstance"));
            }

            // Sweet, set the browser and window
            browserInstance = instances[index];
            // The instance's browser object is cast to the InternetExplorer automation interface
            // to reach its document. The document's parentWindow becomes the evaluator's window,
            // and setting it also resets the evaluator's namespace.
            InternetExplorer ie = (InternetExplorer)browserInstance.BrowserObject;
            IHTMLDocument2 doc = (IHTMLDocument2)ie.Document;
            evaluator.Window = doc.parentWindow;

            // Return our result
            return rm.GetString("Message.AttachSuccess");
        }

        /// <summary>
        /// Detach from the current instance, if any.
        /// </summary>
        /// <returns>Results of the detach request.</returns>
        private string Detach()
        {
            // Clear our instance values
            evaluator.Window = null;
            // Setting the window to null first resets the evaluator to the helpers that need no
            // window; clearing browserInstance then makes the memory and leak commands answer with
            // Exception.NotAttached.
            browserInstance = null;
            return rm.GetString("Message.DetachSuccess");
        }

        /// <summary>
        /// List all current browser instances. Alerts if there are none.
        /// </summary>
        /// <returns>String describing the attached browsers or error message
        /// describing they're missing.</returns>
        private string ListInstances()
        {
            StringBuilder response = new StringBuilder();
            BrowserInstanceCollection instances = browser.GetInstances();
            IHTMLDocument2 doc = null;
            InternetExplorer ie = null;

            // A bit courteous to say there's no browsers open, I know it.
            if (instances.Count == 0)
            {
                // With no windows open a message is returned instead of an empty list.
                return rm.GetString("Message.NoInstances");
            }

            // Otherwise dump the text of each one out
            for (int i = 0; i < instances.Count; i++)
            {
                // Get the document and get it's title and URL and append a newline
                // also append the instance number for clarity
                ie = (InternetExplorer)instances[i].BrowserObject;
                doc = (IHTMLDocument2)ie.Document;
                // Each line gives the index that the attach command accepts, then the document
                // title in quotes and the URL in parentheses.
                response.AppendFormat("{0}: \"{1}\" ({2})\n", i, doc.title, doc.url);
            }

            return response.ToString();
        }

        /// <summary>
        /// Inspect an item in the browser's namespace.
        /// </summary>
        /// <param name="param">The object to inspect</param>
        /// <returns>What the object is</returns>
        private string Inspect(string param)
        {
            // This is just like an eval, we evaluate in the context of the browser
            // and return members.
            if (param == null || param.Equals(""))
            {
                // Missing input and a null evaluation result both return Message.NoObject.
                return rm.GetString("Message.NoObject");
            }
            object o = evaluator.Eval(param);
            if (o == null)
            {
                return rm.GetString("Message.NoObject");
            }
            // Script errors do not arrive here as exceptions, because the evaluator returns them
            // as strings, and those strings are printed as the description.
            return o.ToString();
        }

        /// <summary>
        /// Evaluate and time code
        /// </summary>
        /// <param name="code">The code to evaluate.</param>
        /// <returns>The code evaluated and the time it took it takes
        /// to run.</returns>
        private string TimedEval(string code)
        {
            if (code == null || code.Equals(""))
            {
                // Empty code returns Message.NoCode instead of timing nothing.
                return rm.GetString("Message.NoCode");
            }
            TimedEvalResult timedRes = evaluator.TimedEval(code);
            // The result and the elapsed milliseconds go on separate lines, for example Result: 42
            // and then Time: 15ms.
            return String.Format("Result: {0}{1}Time: {2}ms",
                timedRes.Result, System.Environment.NewLine, timedRes.Elapsed);
        }

        /// <summary>
        /// Format an object's output nicely if possible.
        /// </summary>
        /// <param name="value">Object to format.</param>
        /// <param name="truncate">Whether to truncate very long strings.</param>
        /// <returns>Result of the operation.</returns>
        private String FormatOutput(object value, bool truncate)
        {
            // Do our Javascript formatting
            if (value == null || value.ToString().Equals(""))
            {
                return "null";
            }

            string type = value.GetType().ToString();

            if (type.Equals("System.String"))
            {
                string formattedStr = value.ToString().Replace("\"", "\\\"");
                if (truncate && formattedStr.Length > 80)
                {
                    formattedStr = formattedStr.Substring(0, 80);
                    return String.Format("\"{0}\" (truncated from {1} characters)",
                        formattedStr, value.ToString().Length);
                }
                return String.Format("\"{0}\"", formattedStr);
            }

            else if (type.StartsWith("System") && type.IndexOf("__") == -1)
            {
                return value.ToString();
            }
            else
            {
                return "[object]";
            }
        }

        /// <summary>
        /// Displays help for a given topic.
        /// </summary>
        /// <param name="topic">The topic to display help for.</param>
        /// <returns>The results of the help.</returns>
        private String DisplayHelp(string topic)
        {
            if (topic == null || topic.Length == 0)
            {
                return rm.GetString("Console.Help");
            }

            // Topic help is looked up under a key built from the topic, so the topic attach reads
            // the resource Console.Help(attach).
            string helpStr = rm.GetString(String.Format(@"Console.Help({0})", topic));
            // ResourceManager.GetString returns null for a key that does not exist, and that null
            // is how an unknown topic is detected.
            if (helpStr != null)
            {
                return helpStr;
            }

            return rm.GetString("Message.NotAValidHelpTopic");
        }

        /// <summary>
        /// Get the current memory usaage of the current instance in KB.
        /// An attach must have been previously performed or this will fail.
        /// </summary>
        /// <returns>The memory usage in KB, or a message saying that no
        /// instance is attached.</returns>
        private string GetMemoryUsage()
        {
            if (browserInstance == null)
            {
                return rm.GetString("Exception.NotAttached");
            }
            // The raw reading is divided by 1024 with integer division, so a reading of 2,560 is
            // shown as 2 KB.
            return (browserInstance.GetMemoryUsage() / 1024).ToString() + " KB";
        }

        /// <summary>
        /// Run the leak test and gather the results. The attached instance is
        /// refreshed repeatedly and the average memory growth is reported.
        /// </summary>
        /// <returns>The results of the leak test.</returns>
        private string RunLeakTest()
        {
            // First make sure we're actually attached
            if (browserInstance == null)
            {
                // The leak test needs an attached instance to refresh and measure.
                return rm.GetString("Exception.NotAttached");
            }

            // Grab the number of instances
            int openInstances = browser.GetInstances().Count;

            // Get a baseline for memory usage
            InternetExplorer ie = (InternetExplorer)browserInstance.BrowserObject;
            // Ten refreshes give eleven readings: memory[0] is the baseline taken before any
            // refresh, and memory[1] to memory[10] are taken after each refresh.
            int refreshes = 10;
            int[] memory = new int[refreshes + 1];
            memory[0] = browserInstance.GetMemoryUsage();
            int count = 1;

            // Now repeatedly refresh the instance and grab memory usage
            // after cleanup
            while (refreshes > 0)
            {
                // Start a refresh
                ie.Refresh();

                // Just wait for a bit as such
                while (ie.Busy)
                {
                    // Refresh only starts the reload, so this loop yields the thread until Busy
                    // clears; it has no timeout and waits as long as the page stays busy.
                    System.Threading.Thread.Sleep(0);
                }

                // Trigger the garbage and measure post-collection
                evaluator.Window.execScript("window.CollectGarbage()", "JavaScript");
                // Garbage collection is requested through the evaluator's window before each
                // reading, so memory the script engine can free is not counted as growth.
                memory[count] = browserInstance.GetMemoryUsage();

                // Repeat
                count++;
                refreshes--;
            }

            // Loop through the data and create average leakage
            int[] leakage = new int[memory.Length - 1];
            int sum = 0;
            double avg = 0.0;
            for (int i = 1, j = 0; i < memory.Length; i++, j++)
            {
                // Each entry is the growth from one reading to the next, and a drop is clamped to
                // 0 so that a refresh which frees memory cannot cancel another's growth; readings
                // 1000, 3048 and 2000 give leakage of 2048 and 0.
                leakage[j] = Math.Max((memory[i] - memory[j]), 0);
                sum += leakage[j];
            }
            // The average growth per refresh is converted to KB; ten deltas that sum to 20,480
            // give 20480 / 10 / 1024 = 2.0.
            avg = (((double)sum) / leakage.Length) / 1024;

            // Our final response
            string response = "";
            // An average growth below 1 KB per refresh is reported as no leak, so 2.0 selects
            // Message.LeaksDetected; both messages receive avg as their format argument.
            if (avg < 1)
            {
                response = String.Format(rm.GetString("Message.NoLeaks"), avg);
            }
            else
            {
                response = String.Format(rm.GetString("Message.LeaksDetected"), avg);
            }

            // The instance count was taken before the refreshes; with more than one window open, a
            // note with that count is added to the result.
            if (openInstances > 1)
            {
                response = response + "\n" +
                    String.Format(rm.GetString("Message.LeaksMultipleInstances"), openInstances );
            }
            
            // Return results
            return response;
        }

        /// <summary>
        /// Perform an Eureka-specific command to understand its needs, act
        /// on it, and return the response from its action.
        /// </summary>
        /// <param name="command">The text the user has typed in at the
        /// command prompt that has not been evaluated.</param>
        /// <returns>The result of the command.</returns>
        private string EvalEurekaCommand(string command)
        {
            try
            {
                string response = "";
                // The parameter is everything after the first space, trimmed, so extra words are
                // passed on as one string; it stays empty when the command has no space.
                string param = "";

                // See if there's a parameter for the command
                if (command.IndexOf(" ") > -1)
                {
                    // This will grab the first bit after the " "
                    // and then trim the text
                    param = command.Substring(command.IndexOf(" ") + 1).Trim();
                }

                // Use these rather than the long form "Eureka.Command.Attach"
                // purely to avoid excessive typing
                if (command.StartsWith(rm.GetString("Command.Attach")))
                {
                    // Command names are tried in this order with StartsWith, so the first name
                    // that prefixes the input wins; input that matches none returns an empty
                    // response.
                    response = AttachToInstance(param);
                }
                else if (command.StartsWith(rm.GetString("Command.Detach")))
                {
                    response = Detach();
                }
                else if (command.StartsWith(rm.GetString("Command.Instances")))
                {
                    response = ListInstances();
                }
                else if (command.StartsWith(rm.GetString("Command.Memory")))
                {
                    response = GetMemoryUsage();
                }
                else if (command.StartsWith(rm.GetString("Command.Inspect")))
                {
                    response = Inspect(param);
                }
                else if (command.StartsWith(rm.GetString("Command.LeakTest")))
                {
                    response = RunLeakTest();
                }
                else if (command.StartsWith(rm.GetString("Command.Time")))
                {
                    response = TimedEval(param);
                }
                else if (command.StartsWith(rm.GetString("Command.Help")))
                {
                    response = DisplayHelp(param);
                }

                return response;
            }
            catch (Exception ex)
            {
                // Any exception from a handler, such as a bad attach index or a COM failure while
                // reading a document, is returned as Exception.Head plus its message instead of
                // passing to the caller.
                return rm.GetString("Exception.Head") + ex.Message;
            }
        }
    }
}
