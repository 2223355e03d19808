/*
 * Maps import/export records back into storable entities. One ImportExportClient can become a
 * client, a WS-Federation relying party or a SAML service provider, depending on the method
 * called. Protected resources split into the API resource, its scope links and separate API
 * scopes. The client and identity resource mappings also take an ASP.NET Core Identity
 * ILookupNormalizer.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;
using Cydetra.Saml.Models;
using Cydetra.WsFederation.Models;
using System.Collections.Generic;
using RelyingParty = Cydetra.WsFederation.Models.RelyingParty;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public interface IImportClientMapper
    {
        Client MapExportClient(ImportExportClient exportClient, ILookupNormalizer normalizer);

        /// <summary>
        /// RelyingParty here is the WS-Federation model type, fixed by the using alias at the top
        /// of the file.
        /// </summary>
        RelyingParty MapExportRelyingParty(ImportExportClient exportClient);

        ServiceProvider MapExportServiceProvider(ImportExportClient exportClient);

        IdentityResource MapExportIdentityResource(
            ImportExportIdentityResource exportIdentityResource, ILookupNormalizer normalizer);

        ApiResource MapExportProtectedResource(ImportExportProtectedResource exportProtectedResource);

        ClaimType MapExportClaimType(
            ImportExportClaimType exportClaimType);

        /// <summary>
        /// Returns the scope links of a protected resource apart from the resource itself, so they
        /// are handled as separate entities.
        /// </summary>
        IEnumerable<ApiResourceScope> MapExportProtectedResourceScopes(ImportExportProtectedResource importProtectedResource);
        Scope MapExportApiScope(ImportExportScope importExportScope);
    }
}
