/*
 * Contract for exporting a package from any options that name a target file and package directory.
 * The caller supplies the package-building step as a callback, which receives the project and a
 * string and returns an int.
 */
using System;
using CommandLine;
using Zenranix.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.ProjectHandling;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Package
{
    public interface IPackageExporter
    {
        int Export<T>(T options, Func<IProject, string, int> createPackage) where T : IPackageOptions;
    }
}
