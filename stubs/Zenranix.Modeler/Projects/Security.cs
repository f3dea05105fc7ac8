// Stand-in for Zenranix Studio Pro's modeler: the app's security settings (Zenranix.Modeler.Projects.Security):
// Security$ProjectSecurity (project → ProjectDocuments) with SecurityLevel and UserRoles [{Name, ModuleRoles ["Module.Role"]}],
// and Security$ModuleSecurity (module → ModuleSecurity) with ModuleRoles [{Name}].
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects.Security;
using Zenranix.Modeler.Storage;

namespace Zenranix.Modeler.Projects.Security
{
    public enum SecurityLevel
    {
        CheckNothing,
        Prototype,
        Production
    }

    [StorageType("Security$ProjectSecurity")]
    public class ProjectSecurity : StorageUnit
    {
        public SecurityLevel SecurityLevel => Get<SecurityLevel>("SecurityLevel");
    }

    [StorageType("Security$ModuleSecurity")]
    public class ModuleSecurity : StorageUnit
    {
    }
}

namespace Zenranix.Modeler.Projects
{
    public static class ProjectSecurityExtensions
    {
        extension(IProject project)
        {
            /// <summary>The project's security settings; null when the app has none.</summary>
            public ProjectSecurity Security => ((StorageUnit)project).ContainedUnits.OfType<ProjectSecurity>().FirstOrDefault();
        }
    }
}
