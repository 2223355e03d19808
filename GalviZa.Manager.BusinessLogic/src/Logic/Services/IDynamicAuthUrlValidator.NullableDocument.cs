/*
 * Checks dynamic authentication URLs: fetches a possibly null discovery document for an authority,
 * and validates a metadata address.
 */
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public interface IDynamicAuthUrlValidator
{
    Task<DiscoveryDocument?> GetDiscoveryDoc(string authority);
    Task<bool> ValidateMetadataAddress(string metadataAddr);
}
