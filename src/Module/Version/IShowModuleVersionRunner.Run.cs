/*
 * Redeclares Run for module-version display; new hides the inherited member of the same signature.
 */
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Core;
using System;

namespace Zenranix.MelroDex.Module.Version
{
    public partial interface IShowModuleVersionRunner
    {
        new int Run(ShowModuleVersionOptions options);
    }
}
