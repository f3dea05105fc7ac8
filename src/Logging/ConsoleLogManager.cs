/*
 * Serves as both the log manager and the logger, handing out itself for every class. Each logged
 * exception is written to standard error through the injected terminal as "message: exception
 * message", with no stack trace or inner exceptions.
 */
using System;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Logging;

namespace Zenranix.MelroDex.Logging
{
    /// <summary>Logs to standard error.</summary>
    [Service(typeof(ILogManager))]
    internal class ConsoleLogManager : ILogManager, ILogger
    {
        private readonly ITerminal terminal;

        public ConsoleLogManager(ITerminal terminal)
        {
            this.terminal = terminal;
        }

        public ILogger GetCurrentClassLogger() => this;

        public void ErrorException(string message, Exception exception)
        {
            this.terminal.WriteLine(message + ": " + exception.Message, StdStream.Error);
        }
    }
}
