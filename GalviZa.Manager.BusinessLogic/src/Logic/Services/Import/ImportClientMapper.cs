/*
 * Converts imported export records into the manager's stored entities: clients, WS-Federation
 * relying parties, SAML service providers, identity resources, API resources with their scope
 * links, claim types and API scopes. Each method builds and returns a new object from one input
 * record, and the class keeps no state between calls. The client, relying party and service
 * provider mappings all read the same ImportExportClient, so one exported client can produce up to
 * three objects through separate calls. Normalized lookup names come from the ILookupNormalizer
 * the caller passes in, so lookups by normalized value need the same normalizer used elsewhere.
 */
using System.Security.Claims;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Cydetra.Saml.Models;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public class ImportClientMapper : IImportClientMapper
{
    /// <summary>
    /// Most settings are copied one to one; the collection settings are rebuilt with ToList or
    /// ToDictionary, so the new client gets its own list and dictionary instances rather than the
    /// exporter's. A null collection on the input makes the LINQ call throw ArgumentNullException.
    /// </summary>
    public GalviZa.Manager.BusinessLogic.Entities.Services.Client MapExportClient(ImportExportClient exportClient, ILookupNormalizer normalizer)
    {
        // The client type goes both to the constructor and to the ClientType property below, so
        // both carry the same value.
        return new DuendeClient(exportClient.ClientType)
        {
            ClientId = exportClient.ClientId,
            AbsoluteRefreshTokenLifetime = exportClient.AbsoluteRefreshTokenLifetime,
            AccessTokenLifetime = exportClient.AccessTokenLifetime,
            AccessTokenType = exportClient.AccessTokenType,
            AllowAccessTokensViaBrowser = exportClient.AllowAccessTokensViaBrowser,
            AllowOfflineAccess = exportClient.AllowOfflineAccess,
            AllowPlainTextPkce = exportClient.AllowPlainTextPkce,
            AllowRememberConsent = exportClient.AllowRememberConsent,
            AllowedCorsOrigins = exportClient.AllowedCorsOrigins.ToList(),
            AllowedGrantTypes = exportClient.AllowedGrantTypes.ToList(),
            AllowedScopes = exportClient.AllowedScopes.ToList(),
            AlwaysIncludeUserClaimsInIdToken = exportClient.AlwaysIncludeUserClaimsInIdToken,
            AlwaysSendClientClaims = exportClient.AlwaysSendClientClaims,
            AuthorizationCodeLifetime = exportClient.AuthorizationCodeLifetime,
            BackChannelLogoutSessionRequired = exportClient.BackChannelLogoutSessionRequired,
            BackChannelLogoutUri = exportClient.BackChannelLogoutUri,
            Claims = exportClient.Claims.Select(x => new Claim(x.Key, x.Value)).ToList(),
            ClientClaimsPrefix = exportClient.ClientClaimsPrefix,
            ClientName = exportClient.ClientName,
            ClientUri = exportClient.ClientUri,
            ConsentLifetime = exportClient.ConsentLifetime,
            Description = exportClient.Description,
            DeviceCodeLifetime = exportClient.DeviceCodeLifetime ?? 300,
            EnableLocalLogin = exportClient.EnableLocalLogin,
            Enabled = exportClient.Enabled,
            FrontChannelLogoutSessionRequired = exportClient.FrontChannelLogoutSessionRequired,
            FrontChannelLogoutUri = exportClient.FrontChannelLogoutUri,
            IdentityProviderRestrictions = exportClient.IdentityProviderRestrictions.ToList(),
            IdentityTokenLifetime = exportClient.IdentityTokenLifetime,
            IncludeJwtId = exportClient.IncludeJwtId,
            LogoUri = exportClient.LogoUri,
            PairWiseSubjectSalt = exportClient.PairWiseSubjectSalt,
            PostLogoutRedirectUris = exportClient.PostLogoutRedirectUris.ToList(),
            Properties = exportClient.Properties.ToDictionary(x => x.Key, y => y.Value),
            ProtocolType = exportClient.ProtocolType,
            RedirectUris = exportClient.RedirectUris.ToList(),
            RefreshTokenExpiration = exportClient.RefreshTokenExpiration,
            RefreshTokenUsage = exportClient.RefreshTokenUsage,
            RequireClientSecret = exportClient.RequireClientSecret,
            RequireConsent = exportClient.RequireConsent,
            RequirePkce = exportClient.RequirePkce,
            SlidingRefreshTokenLifetime = exportClient.SlidingRefreshTokenLifetime,
            UpdateAccessTokenClaimsOnRefresh = exportClient.UpdateAccessTokenClaimsOnRefresh,
            UserCodeType = exportClient.UserCodeType,
            UserSsoLifetime = exportClient.UserSSOLifetime,
            NonEditable = exportClient.NonEditable,
            AllowedIdentityTokenSigningAlgorithms = exportClient.AllowedIdentityTokenSigningAlgorithms.ToList(),
            ClientType = exportClient.ClientType,
            NormalizedClientId = normalizer.NormalizeName(exportClient.ClientId),
            NormalizedClientName = normalizer.NormalizeName(exportClient.ClientName),
            CibaLifetime = exportClient.CibaLifetime,
            PollingInterval = exportClient.PollingInterval
        };
    }

    /// <summary>
    /// Reads only the nested RelyingParty record, so the caller must check it is present; a null
    /// RelyingParty fails when its first member is read. ClaimMappings becomes a new dictionary,
    /// and ToDictionary throws ArgumentException if two mappings share a key.
    /// </summary>
    public Cydetra.WsFederation.Models.RelyingParty MapExportRelyingParty(ImportExportClient exportClient)
    {
        // This object has no client id or normalized name; it stays linked to its client only
        // through whatever the caller does with the result.
        return new Cydetra.WsFederation.Models.RelyingParty
        {
            Realm = exportClient.RelyingParty.Realm,
            ClaimMapping = exportClient.RelyingParty.ClaimMappings.ToDictionary(x => x.Key, y => y.Value),
            DigestAlgorithm = exportClient.RelyingParty.DigestAlgorithm,
            SamlNameIdentifierFormat = exportClient.RelyingParty.SamlNameIdentifierFormat,
            SignatureAlgorithm = exportClient.RelyingParty.SignatureAlgorithm,
            TokenType = exportClient.RelyingParty.TokenType
        };
    }

    /// <summary>
    /// The SAML entity id is taken from the outer ClientId, not from the nested ServiceProvider
    /// record, so the service provider and the mapped client share one identifier. Everything else
    /// comes from exportClient.ServiceProvider, which must be non-null.
    /// </summary>
    public Cydetra.Saml.Models.ServiceProvider MapExportServiceProvider(ImportExportClient exportClient)
    {
        // Each of the three endpoint lists is rebuilt the same way: every exported endpoint
        // becomes a new Service from its binding, location, index and default flag. For example,
        // two assertion consumer entries give a two-item list in the same order.
        return new Cydetra.Saml.Models.ServiceProvider
        {
            EntityId = exportClient.ClientId,
            ClaimsMapping = exportClient.ServiceProvider.ClaimMappings.ToDictionary(x => x.Key, y => y.Value),
            EncryptAssertions = exportClient.ServiceProvider.EncryptAssertions,
            RequireSamlMessageDestination = exportClient.ServiceProvider.RequireSamlMessageDestination,
            RequireAuthenticationRequestsSigned = exportClient.ServiceProvider.RequireAuthenticationRequestsSigned,
            SignAssertions = exportClient.ServiceProvider.SignAssertions,
            AllowIdpInitiatedSso = exportClient.ServiceProvider.AllowIdpInitiatedSso,
            NameIdentifierFormat = exportClient.ServiceProvider.NameIdentifierFormat,
            ArtifactDeliveryBindingType = exportClient.ServiceProvider.ArtifactDeliveryBindingType,
            RequireSignedArtifactResponses = exportClient.ServiceProvider.RequireSignedArtifactResponses,
            RequireSignedArtifactResolveRequests = exportClient.ServiceProvider.RequireSignedArtifactResolveRequests,
            AssertionConsumerServices = exportClient.ServiceProvider.AssertionConsumerServices.Select(x => new Service(x.Binding, x.Location, x.Index, x.IsDefault)).ToList(),
            SingleLogoutServices = exportClient.ServiceProvider.SingleLogoutServices.Select(x => new Service(x.Binding, x.Location, x.Index, x.IsDefault)).ToList(),
            ArtifactResolutionServices = exportClient.ServiceProvider.ArtifactResolutionServices.Select(x => new Service(x.Binding, x.Location, x.Index, x.IsDefault)).ToList()
        };
    }

    /// <summary>
    /// NormalizedName is derived from Name with the supplied normalizer, so the two stay consistent
    /// only if Name is not changed later without normalizing again. Duplicate property keys make
    /// ToDictionary throw.
    /// </summary>
    public GalviZa.Manager.BusinessLogic.Entities.Services.IdentityResource MapExportIdentityResource(ImportExportIdentityResource exportIdentityResource, ILookupNormalizer normalizer)
    {
        // The exported AllowedClaims list becomes UserClaims under a different name; the copy is a
        // new list.
        return new DuendeIdentityResource
        {
            Description = exportIdentityResource.Description,
            Enabled = exportIdentityResource.Enabled,
            DisplayName = exportIdentityResource.DisplayName,
            Emphasize = exportIdentityResource.Emphasize,
            Name = exportIdentityResource.Name,
            NormalizedName = normalizer.NormalizeName(exportIdentityResource.Name),
            Required = exportIdentityResource.Required,
            ShowInDiscoveryDocument = exportIdentityResource.ShowInDiscoveryDocument,
            UserClaims = exportIdentityResource.AllowedClaims.ToList(),
            Properties = exportIdentityResource.Properties.ToDictionary(x => x.Key, x => x.Value)
        };
    }

    /// <summary>
    /// Takes no normalizer, so no normalized name is set here. The scope objects of the export are
    /// cut down to their names for the Scopes list.
    /// </summary>
    public GalviZa.Manager.BusinessLogic.Entities.Services.ApiResource MapExportProtectedResource(ImportExportProtectedResource exportProtectedResource)
    {
        // Scopes holds only names; MapExportProtectedResourceScopes builds the matching scope link
        // entities from the same input.
        return new DuendeApiResource
        {
            Description = exportProtectedResource.Description,
            Enabled = exportProtectedResource.Enabled,
            RequireResourceIndicator = exportProtectedResource.RequireResourceIndicator,
            Name = exportProtectedResource.Name,
            DisplayName = exportProtectedResource.DisplayName,
            Scopes =  exportProtectedResource.Scopes.Select(x=>x.Name).ToList(),
            UserClaims = exportProtectedResource.AllowedClaims.ToList(),
            AllowedAccessTokenSigningAlgorithms = exportProtectedResource.AllowedAccessTokenSigningAlgorithms.ToList(),
            Properties = exportProtectedResource.Properties.ToDictionary(x => x.Key, x => x.Value)
        };
    }
    
    /// <summary>
    /// A plain field copy into a new ClaimType, with one conversion: the value type is stored as
    /// the string returned by ToString, not as the exported type itself.
    /// </summary>
    public GalviZa.Manager.BusinessLogic.Entities.Services.ClaimType MapExportClaimType(ImportExportClaimType exportClaimType)
    {
        return new GalviZa.Manager.BusinessLogic.Entities.Services.ClaimType()
        {
            Description = exportClaimType.Description,
            Name = exportClaimType.Name,
            Required = exportClaimType.Required,
            RuleValidationFailureDescription = exportClaimType.RuleValidationFailureDescription,
            UserEditable = exportClaimType.UserEditable,
            Reserved = exportClaimType.Reserved,
            ValueType = exportClaimType.ValueType.ToString(),
            Rule = exportClaimType.Rule
        };
    }

    /// <summary>
    /// Returns a lazy LINQ sequence, so nothing is built until it is enumerated, and every
    /// enumeration creates new ApiResourceScope objects. Only the Scope name is filled in; any link
    /// back to the owning resource must be set by the caller. A resource with no scopes gives an
    /// empty sequence.
    /// </summary>
    public IEnumerable<GalviZa.Manager.BusinessLogic.Entities.Services.ApiResourceScope> MapExportProtectedResourceScopes(ImportExportProtectedResource importProtectedResource)
    {
        return importProtectedResource.Scopes.Select(ies=> new GalviZa.Manager.BusinessLogic.Entities.Services.ApiResourceScope
        {
            Scope = ies.Name,
        });
    }

    /// <summary>
    /// Unlike the other mappers, UserClaims and Properties are assigned as they come from the
    /// input, without ToList or ToDictionary, and no normalized name is computed.
    /// </summary>
    public GalviZa.Manager.BusinessLogic.Entities.Services.Scope MapExportApiScope(ImportExportScope importExportScope)
    {
        return new DuendeScope
        {
            DisplayName = importExportScope.DisplayName,
            Name = importExportScope.Name,
            ShowInDiscoveryDocument = importExportScope.ShowInDiscoveryDocument,
            Required = importExportScope.Required,
            Description = importExportScope.Description,
            Emphasize = importExportScope.Emphasize,
            UserClaims = importExportScope.UserClaims,
            Properties = importExportScope.Properties
        };
    }
}
