/*
 * Lets startup code choose the identity store factory and database connection factory
 * implementations by registering them in the wrapped service collection.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using Cydetra.CustomIdentity.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace GalviZa.Manager.UI.Extensions.DependencyInjection;

public class AdminUIBuilder
{
    private readonly IServiceCollection _serviceCollection;

    public AdminUIBuilder(IServiceCollection serviceCollection)
    {
        _serviceCollection = serviceCollection ?? throw new ArgumentNullException(nameof(serviceCollection));
    }

    /// <summary>
    /// Scoped, so one instance per scope. Calling again adds another registration, and resolving a
    /// single service returns the last one.
    /// </summary>
    public void WithIdentityStore<TStoreFactory>() where TStoreFactory : ISSOStoreFactory =>
        _serviceCollection.AddScoped(typeof(ISSOStoreFactory), typeof(TStoreFactory));

    /// <summary>
    /// Singleton, so one instance lives for the app's lifetime, together with whatever its
    /// constructor receives.
    /// </summary>
    public void WithConnectionFactory<TDatabaseConnectionFactory>() where TDatabaseConnectionFactory : IDuendeDbConnectionFactory =>
        _serviceCollection.AddSingleton(typeof(IDuendeDbConnectionFactory), typeof(TDatabaseConnectionFactory));
}
