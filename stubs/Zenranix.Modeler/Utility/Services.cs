// Stand-in for Zenranix Studio Pro's modeler: its service container ([Service], [RegisterAll], DIContainer).
// Every class marked [Service] in this assembly is a singleton for each interface it implements (or the one named).
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Zenranix.Modeler.Utility
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute(Type serviceType = null) : Attribute
    {
        public Type ServiceType { get; } = serviceType;
    }

    /// <summary>All implementations of the interface are resolved together, as IEnumerable of it.</summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class RegisterAllAttribute : Attribute
    {
    }

    public static class DIContainer
    {
        private static readonly Lazy<IServiceProvider> provider = new(Build);

        private static IServiceProvider Build()
        {
            var services = new ServiceCollection();
            foreach (var type in typeof(DIContainer).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            {
                var attribute = type.GetCustomAttribute<ServiceAttribute>();
                if (attribute == null)
                    continue;
                services.AddSingleton(type);
                var interfaces = attribute.ServiceType != null
                    ? [attribute.ServiceType]
                    : type.GetInterfaces().Where(i => i.Namespace?.StartsWith("System") != true);
                foreach (var serviceType in interfaces)
                    services.AddSingleton(serviceType, sp => sp.GetRequiredService(type));
            }
            return services.BuildServiceProvider();
        }

        public static class ServiceLocator
        {
            public static T ObsoleteResolve<T>() => provider.Value.GetRequiredService<T>();
        }
    }
}
