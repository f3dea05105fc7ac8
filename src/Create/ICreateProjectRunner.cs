/*
 * Contract for creating a named project in an output folder. Template, language code and project
 * ID are optional; it returns success.
 */
using Zenranix.Common;
using Zenranix.Modeler.Storage;

namespace Zenranix.MelroDex.Create
{
    public interface ICreateProjectRunner
    {
        bool Create(string projectName, string outputFolder, Option<string> templateMpkFile, Option<string> languageCode, Option<string> sprintrProjectID, DatabaseFormat format);
    }
}
