// Stand-in for Zenranix Studio Pro's modeler: the unit types that the stand-in reads only through the generic property bag
// (domain models, microflows, pages, Java and JavaScript actions), registered so that each unit loads as its own type.
using Zenranix.Modeler.Storage;

namespace Zenranix.Modeler.DomainModels
{
    [StorageType("DomainModels$DomainModel")]
    public class DomainModel : StorageUnit
    {
    }
}

namespace Zenranix.Modeler.Microflows
{
    [StorageType("Microflows$Microflow")]
    public class Microflow : StorageUnit
    {
    }
}

namespace Zenranix.Modeler.Pages
{
    [StorageType("Pages$Page")]
    public class Page : StorageUnit
    {
    }
}

namespace Zenranix.Modeler.JavaActions
{
    [StorageType("JavaActions$JavaAction")]
    public class JavaAction : StorageUnit
    {
    }
}

namespace Zenranix.Modeler.JavaScriptActions
{
    [StorageType("JavaScriptActions$JavaScriptAction")]
    public class JavaScriptAction : StorageUnit
    {
    }
}
