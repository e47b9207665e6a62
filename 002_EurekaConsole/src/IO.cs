/*
 * Wraps console input and output for the interactive loop and takes its prompt and preamble text
 * from the shared resource manager. ReadLine always writes a fresh line and the prompt before it
 * waits for input, so each response printed afterwards starts on its own line. Write and WriteLine
 * print COM objects returned from the browser as a fixed placeholder and pass everything else to
 * the console's own formatting.
 */
using System;
using System.Resources;

namespace Eureka.Console
{
    /// <summary>
    /// Provides simple IO operations to the console application,
    /// partly to encapsulate strings and partly to allow that additional
    /// i18n strings can be easily provided when they are coded.
    /// </summary>
    public class IO
    {
        /// <summary>
        /// The resource manager used to get strings from our resource file.
        /// </summary>
        private ResourceManager rm = null;

        /// <summary>
        /// Constructor. Initializes by storing our resource manager.
        /// </summary>
        /// <param name="rm">Resource manager to use when looking up strings
        /// to display.</param>
        public IO(ResourceManager rm)
        {
            this.rm = rm;
        }

        /// <summary>
        /// Read a character from the console.
        /// </summary>
        /// <returns>The character read, or an integer of -1 to indicate
        /// there are no more characters to read.</returns>
        public int Read()
        {
            // Returns one character as an int, or -1 once standard input has ended.
            return System.Console.Read();
        }

        /// <summary>
        /// Read a line from the console, for our version of this the readline
        /// writes the prompt automatically.
        /// </summary>
        /// <returns>The line that was read, or null if the input has
        /// ended.</returns>
        public string ReadLine()
        {
            WritePrompt();
            // Returns null when the input stream ends, so the caller has to check for null before
            // using the line.
            return System.Console.ReadLine();
        }

        /// <summary>
        /// Write a string to the console.
        /// </summary>
        /// <param name="obj">Object which has formatting that will
        /// return a legible string.</param>
        public void Write(object obj)
        {
            // The argument must not be null, since GetType is called on it; browser COM objects
            // report the runtime type name System.__ComObject, which is matched here as an exact
            // string.
            string objType = obj.GetType().ToString();
            if (objType.Equals("System.__ComObject"))
            {
                System.Console.Write("[object/function]");
                return;
            }
            System.Console.Write(obj);
        }

        /// <summary>
        /// Write a line to the console.
        /// </summary>
        /// <param name="obj">Object which has formatting that will
        /// return a legible string.</param>
        public void WriteLine(object obj)
        {
            // Same COM check as Write, but it ends the line after the output.
            string objType = obj.GetType().ToString();
            if (objType.Equals("System.__ComObject"))
            {
                System.Console.WriteLine("[object/function]");
                return;
            }
            System.Console.WriteLine(obj);
        }

        /// <summary>
        /// Write the prompt at the beginning of a new line so that it
        /// is ready to display a response.
        /// </summary>
        public void WritePrompt()
        {
            // The empty WriteLine ends whatever response was written last, so the prompt always
            // starts on a new line.
            System.Console.WriteLine("");
            System.Console.Write(rm.GetString("Console.Prompt"));
        }

        /// <summary>
        /// Write a preamble about the application to the
        /// screen so the user knows what they're running.
        /// </summary>
        public void WritePreamble()
        {
            System.Console.Write(rm.GetString("Console.Preamble"));
        }
    }
}
