// Stand-in for Zenranix Studio Pro's modeler: its logging interfaces (Zenranix.Modeler.Utility.Logging).
// mx's implementation writes to the console (Zenranix.MelroDex.Logging.ConsoleLogManager).
namespace Zenranix.Modeler.Utility.Logging
{
    public interface ILogManager
    {
        ILogger GetCurrentClassLogger();
    }

    public interface ILogger
    {
        void ErrorException(string message, Exception exception);
    }
}
