/*
 * Sends text to standard output or standard error as chosen by a StdStream value, with Terminal as
 * the console implementation behind ITerminal.
 */
using System;
using System.IO;
using Zenranix.Modeler.Utility;

namespace Zenranix.CommandLine.Shared
{
    public enum StdStream
    {
        Out,
        Error,
        /// <summary>
        /// StdStream.StdOut and StdStream.StdErr have the same values as Out and Error, so either
        /// spelling selects the same stream.
        /// </summary>
        StdOut = Out,
        StdErr = Error
    }

    public interface ITerminal
    {
        void Write(object value, StdStream stream = StdStream.Out);

        void WriteLine(object value, StdStream stream = StdStream.Out);

        /// <summary>Writes the exception's message.</summary>
        void WriteLine(Exception exception, StdStream stream = StdStream.Out);

        void WriteEmptyLine();
    }

    /// <summary>The console: standard output and standard error.</summary>
    [Service]
    public class Terminal : ITerminal
    {
        public void Write(object value, StdStream stream = StdStream.Out) => Writer(stream).Write(value);

        public void WriteLine(object value, StdStream stream = StdStream.Out) => Writer(stream).WriteLine(value);

        public void WriteLine(Exception exception, StdStream stream = StdStream.Out) => Writer(stream).WriteLine(exception.Message);

        /// <summary>
        /// Unlike the other members, this takes no stream argument and always writes to standard
        /// output.
        /// </summary>
        public void WriteEmptyLine() => Console.WriteLine();

        /// <summary>
        /// Any value other than Error falls back to standard output, including a number cast to
        /// StdStream that names no member.
        /// </summary>
        private static TextWriter Writer(StdStream stream) => stream == StdStream.Error ? Console.Error : Console.Out;
    }
}
