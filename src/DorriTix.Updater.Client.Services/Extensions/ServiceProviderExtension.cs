/*
 * Resolves a service, throwing InvalidOperationException that names the type when it is not
 * registered.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace DorriTix.Updater.Client.Services.Extensions;

public static class ServiceProviderExtension
{
    public static T GetServiceOrThrow<T>(this IServiceProvider serviceProvider)
    {
        var service = serviceProvider.GetService<T>();

        if (service is null)
        {
            throw new InvalidOperationException($"Сервис {typeof(T)} не зарегистрирован.");
        }

        return service;
    }
}
