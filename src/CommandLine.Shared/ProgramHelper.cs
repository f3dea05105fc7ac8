using System;
using System.Reflection;
using Zenranix.Modeler.Utility;

namespace Zenranix.CommandLine.Shared
{
    public static class ProgramHelper
    {
        /// <summary>
        /// Resolves <typeparamref name="T"/> from the container (built once per process) and runs it.
        /// Returns its exit code; an exception it lets through is printed as its message on standard error and gives 1.
        /// </summary>
        public static int InitializeAndRun<T>(Func<T, int> run)
        {
            try
            {
                return run(DIContainer.ServiceLocator.ObsoleteResolve<T>());
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException or TypeInitializationException && e.InnerException != null)
                    e = e.InnerException;
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
