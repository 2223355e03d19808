/*
 * Maps stored configuration into import/export shapes. The three client kinds, ordinary clients,
 * SAML service providers and WS-Federation relying parties, are written into an ImportExportClient
 * passed in by the caller. Protected resources with their linked scopes, identity resources and
 * claim types are instead returned as export objects.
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

    ImportExportProtectedResource MapProtectedResources(ApiResource resource, List<Scope> linkedScopes);

    ImportExportIdentityResource MapIdentityResource(IdentityResource identityResource);

    IEnumerable<ImportExportClaimType> MapClaimTypes(IEnumerable<ISSOClaimType> claimTypes);
}
