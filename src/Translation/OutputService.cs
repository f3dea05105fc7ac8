/*
 * Writes console messages at three levels: Info goes plainly to standard output, Warning goes to
 * standard output in dark yellow, and Error goes to standard error in dark red.
 */
using System;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Translation
{
    [Service]
    internal class OutputService : IOutput
    {
        public void Info(string message)
        {
            Console.WriteLine(message);
        }

        public void Error(string message)
        {
            // The previous color is saved and restored afterwards, so later plain output is not
            // left tinted.
            var oldColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.DarkRed;
            Console.Error.WriteLine(message);
            Console.ForegroundColor = oldColor;
        }

        public void Warning(string message)
        {
            var oldColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.DarkYellow;
            Console.WriteLine(message);
            Console.ForegroundColor = oldColor;
        }
    }
}
