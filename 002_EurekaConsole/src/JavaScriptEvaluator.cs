/*
 * Wraps the core script evaluator so the console can run user code inside an attached browser
 * window and get readable text back when that code fails. Setting Window passes the window to the
 * core evaluator and then calls Reset. Reset clears the evaluator's state and reinstalls the
 * helper scripts from the resource file, so the helpers always belong to the current window. Eval
 * and TimedEval forward to the core evaluator and catch every exception, returning text that
 * starts with the Exception.Head resource instead of throwing. The resource manager is shared with
 * the rest of the console and is only read here.
 */
using System;
using System.Resources;

using Eureka.Lib.Interfaces;
using Eureka.Lib.InternetExplorer;

using mshtml;

namespace Eureka.Console
{
    /// <summary>
    /// As with <see cref="Eureka.Lib.InternetExplorer.JavaScriptEvaluator"/>, this class takes
    /// care of all interaction with the script the user provides, with the
    /// exception of logging and issuing commands. With the
    /// <see cref="IHTMLWindow2"/> object that is passed to it, it allows for
    /// evaluation of script in the language used by the browser itself.
    /// 
    /// This class is a wrapper around the core evaluator.
    /// </summary>
    public class JavaScriptEvaluator : IJavaScriptEvaluator, IDisposable
    {
        /// <summary>
        /// Our evaluator.
        /// </summary>
        private Eureka.Lib.InternetExplorer.JavaScriptEvaluator evaluator;
        /// <summary>
        /// The current <see cref="ResourceManager"/>.
        /// </summary>
        private ResourceManager rm;

        /// <summary>
        /// Constructor. Creates a Javascript evaluator from the resource manager.
        /// </summary>
        /// <param name="rm">Provides access to the resources we need.</param>
        public JavaScriptEvaluator(ResourceManager rm)
        {
            // Only the core evaluator is created here and Reset is not called, so no helper
            // scripts are installed until Window is set or Reset is called directly.
            evaluator = new Eureka.Lib.InternetExplorer.JavaScriptEvaluator();
            this.rm = rm;
        }

        /// <summary>
        /// Get or set the parent window for our application.
        /// 
        /// If the window is given as non-null then you will be able to execute
        /// code in the context of that window you will have access to its
        /// global scope as well as to specific objects using <see cref="Eval"/>
        /// depending on the language itself.
        /// 
        /// Setting the window will automatically call <see cref="Reset"/>.
        /// </summary>
        public IHTMLWindow2 Window
        {
            get { return evaluator.Window; }
            set
            {
                // The window is assigned before Reset so that Reset's null check and the scripts
                // it adds see the new window; setting null also runs Reset, which leaves only the
                // helpers that do not need a window.
                evaluator.Window = value;
                Reset();
            }
        }

        /// <summary>
        /// Add some code to our namespace.
        /// </summary>
        /// <param name="code">The code to add.</param>
        public void AddCode(string code)
        {
            // Code added here lasts only until the next Reset, and every change of Window triggers
            // one.
            evaluator.AddCode(code);
        }

        /// <summary>
        /// Make an object available as part of our namespace making it
        /// available to all script evaluated on this object in the future.
        /// </summary>
        /// <param name="name">Access name for the object.</param>
        /// <param name="obj">The object to provide a reference to.</param>
        /// <param name="addMembers">Whether the object's methods and
        /// properties should be shown at first inspection.</param>
        public void AddObject(string name, object obj, bool addMembers)
        {
            evaluator.AddObject(name, obj, addMembers);
        }

        /// <summary>
        /// We will need to call this after a new Window is set, we use it to
        /// clean up any state we have and establish new namespaces.
        /// </summary>
        public void Reset()
        {
            evaluator.Reset();
            // Reset clears the namespace first, so these additions must come after it;
            // Script.Inspect and Script.FormatValue are installed whether or not a window is
            // attached.
            evaluator.AddCode(rm.GetString("Script.Inspect"));
            evaluator.AddCode(rm.GetString("Script.FormatValue"));
            if (evaluator.Window != null)
            {
                // Script.Eval is installed only when there is a window to run it in.
                evaluator.AddCode(rm.GetString("Script.Eval"));
            }
        }

        /// <summary>
        /// Evaluate some text as a language appropriate to the browser.
        /// </summary>
        /// <param name="code">The code to evaluate.</param>
        public object Eval(string code)
        {
            try
            {
                return evaluator.Eval(code);
            }
            catch (Exception ex)
            {
                // Any exception from the core evaluator comes back as a string made of the
                // Exception.Head resource and the message, so callers such as
                // CommandEvaluator.Eval and Inspect print it like a normal result instead of
                // failing.
                return rm.GetString("Exception.Head") + ex.Message;
            }
        }

        /// <summary>
        /// Evaluate some text as a language appropriate to the browser, and
        /// return the time it took to evaluate it.
        /// </summary>
        /// <remarks>This will have exceeded the time to actually evaluate, the
        /// wrapper it employs will add time as well.</remarks>
        /// <param name="code">The code to evaluate.</param>
        /// <returns>The result of the evaluation and how long (in milliseconds)
        /// it took to evaluate it.</returns>
        public Eureka.Lib.Core.TimedEvalResult TimedEval(string code)
        {
            try
            {
                return evaluator.TimedEval(code);
            }
            catch (Exception ex)
            {
                // On failure the error text goes in the result slot and the elapsed time is 0, so
                // a failed timing is shown as 0ms.
                return new Eureka.Lib.Core.TimedEvalResult(rm.GetString("Exception.Head") + ex.Message, 0);
            }
        }

        /// <summary>
        /// Release all of our resources.
        /// </summary>
        public void Dispose()
        {
            evaluator.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
