/*
 * Shares one resource manager between the command evaluator and the console IO, then evaluates and
 * prints each input line until a line starts with the localized quit text.
 */
namespace Eureka {
    using System;
    using System.Text;
    using System.Reflection;

    class Eureka {
        [STAThread]
        static void Main(string[] args) {
            System.Resources.ResourceManager rm =
                new System.Resources.ResourceManager(
                    "Eureka.Resources",
                    System.Reflection.Assembly.GetExecutingAssembly()
                );
            global::Eureka.Console.CommandEvaluator eval = new global::Eureka.Console.CommandEvaluator(rm);
            global::Eureka.Console.IO IO = new global::Eureka.Console.IO(rm);
            IO.WritePreamble();
            string command = IO.ReadLine();
            // The quit line itself is never evaluated, and any line that merely begins with that
            // text also ends the session.
            while (!command.StartsWith(rm.GetString("Command.Quit"))) {
                IO.WriteLine(eval.Eval(command));
                command = IO.ReadLine();
            }
        }
    }
}
