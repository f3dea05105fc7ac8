using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.JavaActions;

namespace Zenranix.MelroDex.JavaVersion
{
    interface IShowJavaVersionRunner
    {
        int Run(ShowJavaVersionOptions options);
    }
}
