/*
 * Maps stored entities into the import/export shape. The three client methods fill an
 * ImportExportClient supplied by the caller instead of returning one. This lets OAuth client, SAML
 * service provider and WS-Federation relying party data be written onto a single object. Resources
 * and claim types come back as export objects.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using System.Collections.Generic;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Mappers
{
    public interface IExportClientMapper
    {
        void MapClient(Client client, ImportExportClient exportClient);
        void MapServiceProvider(ServiceProvider serviceProvider, ImportExportClient client);
        void MapRelyingParty(RelyingParty relyingParty, ImportExportClient exportClient);
        /// <summary>
        /// The scopes linked to the resource are passed in beside it as a list.
        /// </summary>
        ImportExportProtectedResource MapProtectedResources(ApiResource resource, List<Scope> linkedScopes);
        ImportExportIdentityResource MapIdentityResource(IdentityResource identityResource);
        IEnumerable<ImportExportClaimType> MapClaimTypes(IEnumerable<ISSOClaimType> claimTypes);
    }
}
