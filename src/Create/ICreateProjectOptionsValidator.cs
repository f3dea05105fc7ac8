/*
 * Contract for checking project-creation options and returning a Result instead of throwing.
 */
using CommandLine;
using Zenranix.Modeler.Packages.Metadata;
using Zenranix.Modeler.Utility;
using Zenranix.MelroDex.Create;
using Zenranix.Common;

namespace Zenranix.MelroDex.Create
{
    public interface ICreateProjectOptionsValidator
    {
        Result Validate(CreateProjectOptions createProjectOptions);
    }
}
