/*
 * Immutable holder that pairs a SAML service provider entity with a name and an identifier, all
 * set once in the constructor and exposed through get-only properties.
 */
using IdentityServer4.Saml.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    public class ServiceProviderWithName
    {
        public ServiceProviderWithName(
            ServiceProvider serviceProvider,
            string name,
            string identifier)
        {
            this.ServiceProvider = serviceProvider;
            this.Name = name;
            this.Identifier = identifier;
        }
        public ServiceProvider ServiceProvider { get; }
        public string Name { get; }
        public string Identifier { get; }
    }
}
