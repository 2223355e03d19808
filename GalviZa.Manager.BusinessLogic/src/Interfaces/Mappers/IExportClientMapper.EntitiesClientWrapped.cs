/*
 * Maps stored entities into import/export models. The client, service-provider and relying-party
 * methods fill an ImportExportClient passed in and return nothing. The other methods build and
 * return new models for API resources with their linked scopes, identity resources and claim
 * types.
 */
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using Cydetra.WsFederation.EntityFramework.Entities;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Mappers;

public interface IExportClientMapper
{
    void MapClient(Client client, ImportExportClient exportClient);

    void MapServiceProvider(ServiceProvider serviceProvider, ImportExportClient client);

    void MapRelyingParty(RelyingParty relyingParty, ImportExportClient exportClient);

    /// <summary>
    /// The caller supplies the scopes linked to the resource; they are not looked up here.
    /// </summary>
    ImportExportProtectedResource MapProtectedResources(
        ApiResource resource,
        List<Scope> linkedScopes);

    ImportExportIdentityResource MapIdentityResource(
        IdentityResource identityResource);

    IEnumerable<ImportExportClaimType> MapClaimTypes(IEnumerable<ISSOClaimType> claimTypes);
}
