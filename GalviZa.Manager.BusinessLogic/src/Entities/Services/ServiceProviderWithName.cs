/*
 * Pairs a SAML service provider entity with a name and identifier in a read-only object, set once
 * from the primary constructor.
 */
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class ServiceProviderWithName(ServiceProvider serviceProvider, string name, string identifier)
{
    public ServiceProvider ServiceProvider { get; } = serviceProvider;
    public string Name { get; } = name;
    public string Identifier { get; } = identifier;
}
