/*
 * Registers services into the collection passed to the constructor. One call adds a scoped
 * ISSOStoreFactory implementation, and when a single factory is resolved, the last registration
 * wins. The other call adds a scoped IUserReport, and several reports can be added side by side.
 */
using Microsoft.Extensions.DependencyInjection;
using Cydetra.CustomIdentity.Interfaces;
using GalviZa.Manager.BusinessLogic.Logic.Services.Reports;

namespace GalviZa.Manager.UI.Builder;

public class AdminUIBuilder
{
    protected readonly IServiceCollection _serviceCollection;

    public AdminUIBuilder(IServiceCollection serviceCollection) 
    {
        // A null collection fails here at construction instead of at the first registration call.
        _serviceCollection = serviceCollection ?? throw new ArgumentNullException(nameof(serviceCollection));
    }

    public void WithIdentityStore<TStoreFactory>()
        where TStoreFactory : ISSOStoreFactory
    {
        _serviceCollection.AddScoped(typeof(ISSOStoreFactory), typeof(TStoreFactory));
    }

    public void AddUserReport<T>() where T : class, IUserReport
    {
        _serviceCollection.AddScoped<IUserReport, T>();
    }
}
