/*
 * Registers each class in this assembly that is assignable to an interface from a namespace ending
 * in Abstractions. Each one becomes a singleton under every interface it implements.
 */
using Microsoft.Extensions.DependencyInjection;
using DorriTix.Updater.Client.Services.Abstractions;
using Scrutor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DorriTix.Updater.Client.Services.Extensions;

public static class ServiceCollectionExtension
{
    public static IServiceCollection AddServices(this IServiceCollection services)
    {
        var assembly = typeof(IToolsRemoteObserver).Assembly;
        var interfaces = GetPublicInterfaces(assembly);

        // AsImplementedInterfaces registers a matched class under all of its interfaces, not only
        // the Abstractions ones.
        services.Scan(scan => scan
            .FromAssemblies(assembly)
            .AddClasses(classes => { classes.AssignableToAny(interfaces); }).AsImplementedInterfaces()
            .WithLifetime(ServiceLifetime.Singleton));

        return services;
    }

    private static IEnumerable<Type> GetPublicInterfaces(Assembly assembly)
    {
        // Every type in such a namespace is included, not only interfaces, so any class placed
        // there is also a match target.
        return assembly.GetTypes()
            .Where(x => x.Namespace != null && x.Namespace.EndsWith("Abstractions"));
    }
}
