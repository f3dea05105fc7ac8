// Stand-in for Zenranix Studio Pro's modeler: the code annotations of Zenranix.Common.
namespace Zenranix.Common
{
    /// <summary>The symbol is used through reflection (e.g. set by the command-line parser).</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }

    /// <summary>The value may be null.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
