/*
 * Lets the admin UI setup choose the class that makes database connections for the Duende stores,
 * by registering it in the service collection the base builder holds.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.UI.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.UI.IdentityServer.Builder
{
    public class DuendeAdminUIBuilder : AdminUIBuilder
    {
        public DuendeAdminUIBuilder(IServiceCollection serviceCollection) : base(serviceCollection)
        {
        }

        public void WithConnectionFactory<TDatabaseConnectionFactory>() where TDatabaseConnectionFactory : IDuendeDbConnectionFactory
        {
            // A singleton, so one factory instance serves the whole app; calling this twice adds
            // two registrations, and resolving the interface then returns the last one added.
            _serviceCollection.AddSingleton(typeof(IDuendeDbConnectionFactory), typeof(TDatabaseConnectionFactory));
        }
    }
}
