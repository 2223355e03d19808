/*
 * Resolves a service and throws MissingDependencyException when none is registered; for a
 * non-nullable value type T the null check never holds, so default is returned.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Cydetra.Enforcer.AspNetCore;

namespace GalviZa.Manager.UI.Extensions;

public static class ServiceProviderExtensions
{
    public static T TryGetService<T>(this IServiceProvider serviceProvider)
    {
        var result = serviceProvider.GetService<T>();
        if (result == null)
        {
            throw new MissingDependencyException($"Failed to get service '{typeof(T).Name}'");
        }

        return result;
    }
}
