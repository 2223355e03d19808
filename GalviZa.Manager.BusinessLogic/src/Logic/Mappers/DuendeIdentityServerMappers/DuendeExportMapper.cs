/*
 * Copies identity-server configuration entities into flat import/export models: clients, SAML
 * service providers, WS-Federation relying parties, API and identity resources with their scopes,
 * and claim types. MapClient fills an existing export client and resets both of its protocol
 * sub-objects to null. MapServiceProvider or MapRelyingParty must therefore run after it, or the
 * sub-object they attach is wiped. Secret and certificate values are not carried into the export
 * models; only the HadSecrets and HadCertificates flags record whether any existed. Source
 * collections are copied into new lists or dictionaries, so the export models do not share
 * collection instances with the entities.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.DuendeIdentityServerMappers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Claims;
    using GalviZa.Identity;
    using Interfaces.Mappers;
    using Manager.BusinessLogic.Entities.Export;
    using Manager.BusinessLogic.Entities.Services;
    using IdentityServer4.Saml.EntityFramework.Entities;
    using Cydetra.WsFederation.EntityFramework.Entities;


    /// <summary>
    /// Stateless, so one instance can serve any number of mapping calls; every method works only on
    /// its arguments.
    /// </summary>
    public class DuendeExportMapper : IExportClientMapper
    {
        /// <summary>
        /// Writes into the caller's export object instead of returning a new one, so callers can
        /// create it first and then layer protocol-specific parts onto it.
        /// </summary>
        public void MapClient(Client client, ImportExportClient exportClient)
        {
            if (exportClient == null) throw new ArgumentNullException(nameof(ImportExportClient));
            if (client == null) throw new ArgumentNullException(nameof(client));

            // Scalar settings are copied one to one, so an export holds the client's lifetimes,
            // flags and URIs exactly as stored, with no defaults applied.
            exportClient.ClientType = client.ClientType;
            exportClient.ClientName = client.ClientName;
            exportClient.AlwaysIncludeUserClaimsInIdToken = client.AlwaysIncludeUserClaimsInIdToken;
            exportClient.AccessTokenType = client.AccessTokenType;
            exportClient.DeviceCodeLifetime = client.DeviceCodeLifetime;
            exportClient.UserCodeType = client.UserCodeType;
            exportClient.NonEditable = client.NonEditable;
            exportClient.UserSSOLifetime = client.UserSsoLifetime;
            exportClient.UpdateAccessTokenClaimsOnRefresh = client.UpdateAccessTokenClaimsOnRefresh;

            exportClient.AbsoluteRefreshTokenLifetime = client.AbsoluteRefreshTokenLifetime;
            exportClient.AccessTokenLifetime = client.AccessTokenLifetime;
            exportClient.AllowAccessTokensViaBrowser = client.AllowAccessTokensViaBrowser;
            exportClient.AllowOfflineAccess = client.AllowOfflineAccess;
            exportClient.AllowPlainTextPkce = client.AllowPlainTextPkce;
            exportClient.AllowRememberConsent = client.AllowRememberConsent;
            exportClient.AlwaysSendClientClaims = client.AlwaysSendClientClaims;
            exportClient.AuthorizationCodeLifetime = client.AuthorizationCodeLifetime;
            exportClient.BackChannelLogoutSessionRequired = client.BackChannelLogoutSessionRequired;
            exportClient.BackChannelLogoutUri = client.BackChannelLogoutUri;
            exportClient.ClientClaimsPrefix = client.ClientClaimsPrefix;
            exportClient.ClientId = client.ClientId;
            exportClient.ClientUri = client.ClientUri;
            exportClient.ConsentLifetime = client.ConsentLifetime;
            exportClient.Description = client.Description;
            exportClient.EnableLocalLogin = client.EnableLocalLogin;
            exportClient.Enabled = client.Enabled;
            exportClient.FrontChannelLogoutSessionRequired = client.FrontChannelLogoutSessionRequired;
            exportClient.FrontChannelLogoutUri = client.FrontChannelLogoutUri;
            exportClient.IdentityTokenLifetime = client.IdentityTokenLifetime;
            exportClient.IncludeJwtId = client.IncludeJwtId;
            exportClient.LogoUri = client.LogoUri;
            exportClient.PairWiseSubjectSalt = client.PairWiseSubjectSalt;
            exportClient.ProtocolType = client.ProtocolType;
            exportClient.RefreshTokenExpiration = client.RefreshTokenExpiration;
            exportClient.RefreshTokenUsage = client.RefreshTokenUsage;
            exportClient.RequireClientSecret = client.RequireClientSecret;
            exportClient.RequireConsent = client.RequireConsent;
            exportClient.RequirePkce = client.RequirePkce;
            exportClient.SlidingRefreshTokenLifetime = client.SlidingRefreshTokenLifetime;

            // A null source collection gives a null export list here, but the signing-algorithm
            // list at the next line becomes empty instead. Consumers of the export must handle
            // both shapes, and import code cannot tell "none" from "unset" for these lists.
            exportClient.AllowedGrantTypes = client.AllowedGrantTypes?.ToList();
            exportClient.AllowedCorsOrigins = client.AllowedCorsOrigins?.ToList();
            exportClient.AllowedScopes = client.AllowedScopes?.ToList();
            exportClient.AllowedIdentityTokenSigningAlgorithms = client.AllowedIdentityTokenSigningAlgorithms == null ? new List<string>() : client.AllowedIdentityTokenSigningAlgorithms.ToList();
            // Claims are flattened to type/value pairs in a list rather than a dictionary, so two
            // claims with the same type, such as two "role" entries, both survive.
            exportClient.Claims = client.Claims?.Select(c => new KeyValuePair<string, string>(c.Type,c.Value)).ToList();
            exportClient.IdentityProviderRestrictions = client.IdentityProviderRestrictions?.ToList();
            exportClient.PostLogoutRedirectUris = client.PostLogoutRedirectUris?.ToList();
            exportClient.Properties = client.Properties?.Select(p => new KeyValuePair<string, string>(p.Key, p.Value)).ToList();
            exportClient.RedirectUris = client.RedirectUris?.ToList();
            // Cleared so that an export object reused for another client cannot keep a stale SAML
            // or WS-Federation section; the matching Map call must follow to set the right one.
            exportClient.RelyingParty = null;
            exportClient.ServiceProvider = null;
            // The lifted comparison is false when ClientSecrets is null, because null > 0 is
            // false. So a null collection gives false, a collection of 0 gives false, and one of 2
            // secrets gives true.
            exportClient.HadSecrets = client.ClientSecrets?.Count > 0;
        }

        /// <summary>
        /// Replaces any existing ServiceProvider section with a freshly built one rather than
        /// merging into it.
        /// </summary>
        public void MapServiceProvider(ServiceProvider serviceProvider, ImportExportClient exportClient)
        {
            if (serviceProvider == null) throw new ArgumentNullException(nameof(serviceProvider));
            if (exportClient == null) throw new ArgumentNullException(nameof(exportClient));
            // The same MapExportSamlService name serves both service lists; the compiler picks the
            // overload from the element type of each collection.
            exportClient.ServiceProvider = new ImportExportServiceProvider()
                                           {
                                                AssertionConsumerServices = serviceProvider.AssertionConsumerServices?.Select(MapExportSamlService).ToList(),
                                                ClaimMappings = serviceProvider.ClaimsMapping?.Select(cm => new KeyValuePair<string, string>(cm.OriginalClaimType, cm.NewClaimType))
                                                                .ToList(),
                                                EncryptAssertions = serviceProvider.EncryptAssertions,
                                                RequireSamlMessageDestination = serviceProvider.RequireSamlMessageDestination,
                                                RequireAuthenticationRequestsSigned = serviceProvider.RequireAuthenticationRequestsSigned,
                                                SignAssertions=serviceProvider.SignAssertions,
                                                AllowIdpInitiatedSso=serviceProvider.AllowIdpInitiatedSso,
                                                SingleLogoutServices = serviceProvider.SingleLogoutServices?.Select(MapExportSamlService).ToList(),
                                                HadCertificates=serviceProvider.EncryptionCertificate?.Length>0||serviceProvider.SigningCertificates?.Count>0
                                                                
                                           };
        }

        /// <summary>
        /// Builds a new export object and takes the linked scopes as a separate argument rather
        /// than reading them from the resource. Each scope is mapped inline, with its user claims
        /// and properties copied when present and left null when absent. Resource-level lists and
        /// dictionaries become empty when null, while per-scope UserClaims and Properties stay
        /// null. Enumerable.ToDictionary throws ArgumentException if a properties collection holds
        /// two entries with the same key, unlike the client mapping, which keeps duplicates as a
        /// list of pairs.
        /// </summary>
        public ImportExportProtectedResource MapProtectedResources(ApiResource apiResource, List<Scope> linkedScopes)
        {
            if (apiResource == null) throw new ArgumentNullException(nameof(apiResource));
            DuendeApiResource duendeApiResource = apiResource as DuendeApiResource;
            return new ImportExportProtectedResource()
            {
                Name = duendeApiResource.Name,
                DisplayName = duendeApiResource.DisplayName,
                Description = duendeApiResource.Description,
                Enabled = duendeApiResource.Enabled,
                RequireResourceIndicator = duendeApiResource.RequireResourceIndicator,
                NonEditable = duendeApiResource.NonEditable,
                HadSecrets = duendeApiResource.ApiSecrets.Count > 0,
                AllowedClaims = duendeApiResource.UserClaims == null ? new List<string>() : duendeApiResource.UserClaims.Select(uc => uc).ToList(),
                Properties = duendeApiResource.Properties == null ? new Dictionary<string, string>() : duendeApiResource.Properties.ToDictionary(x => x.Key, x => x.Value),
                AllowedAccessTokenSigningAlgorithms = duendeApiResource.AllowedAccessTokenSigningAlgorithms == null ? new List<string>() : duendeApiResource.AllowedAccessTokenSigningAlgorithms.ToList(),
                Scopes = linkedScopes == null ? new List<ImportExportScope>() : linkedScopes.Select(s => new ImportExportScope()
                {
                    Description = s.Description,
                    Name = s.Name,
                    DisplayName = s.DisplayName,
                    Required = s.Required,
                    Emphasize =  s.Emphasize,
                    ShowInDiscoveryDocument = s.ShowInDiscoveryDocument,
                    UserClaims = s.UserClaims?.Select(uc => uc).ToList(),
                    Properties = s.Properties?.ToDictionary(x => x.Key, x => x.Value)
                }).ToList()

            };
        }

        /// <summary>
        /// Differs from the API-resource mapping in how nulls are treated: a null UserClaims yields
        /// a null AllowedClaims, while null Properties yields an empty dictionary. Duplicate
        /// property keys make ToDictionary throw.
        /// </summary>
        public ImportExportIdentityResource MapIdentityResource(IdentityResource identityResource)
        {
            return new ImportExportIdentityResource()
            {
                Name = identityResource.Name,
                AllowedClaims = identityResource.UserClaims?.ToList(),
                Description = identityResource.Description,
                DisplayName = identityResource.DisplayName,
                Emphasize = identityResource.Emphasize,
                Enabled = identityResource.Enabled,
                NonEditable = identityResource.NonEditable,
                Required = identityResource.Required,
                ShowInDiscoveryDocument = identityResource.ShowInDiscoveryDocument,
                Properties = identityResource.Properties == null ? new Dictionary<string, string>() : identityResource.Properties.ToDictionary(x => x.Key, x => x.Value),
            };
        }

        /// <summary>
        /// Projects a single-logout endpoint to the shared SAML service shape; binding, default
        /// flag, index and location are copied unchanged.
        /// </summary>
        private ImportExportSamlService MapExportSamlService(SingleLogoutService singleLogoutService)
        {
            return new ImportExportSamlService()
            {
                Binding = singleLogoutService.Binding,
                IsDefault = singleLogoutService.IsDefault,
                Index = singleLogoutService.Index,
                Location = singleLogoutService.Location
            };
        }

        /// <summary>
        /// Same projection as the single-logout overload, kept separate because assertion consumer
        /// services are a different entity type with the same four fields.
        /// </summary>
        private ImportExportSamlService MapExportSamlService(AssertionConsumerService consumerService)
        {
            return new ImportExportSamlService()
            {
                Binding = consumerService.Binding,
                IsDefault = consumerService.IsDefault,
                Index = consumerService.Index,
                Location = consumerService.Location
            };
        }

        /// <summary>
        /// Replaces any existing RelyingParty section. Claim mappings are kept as an ordered list
        /// of original-to-new type pairs, so one original claim type may map to several new types.
        /// </summary>
        public void MapRelyingParty(RelyingParty relyingParty, ImportExportClient exportClient)
        {
            if (exportClient == null) throw new ArgumentNullException(nameof(ImportExportClient));
            if (relyingParty == null) throw new ArgumentNullException(nameof(RelyingParty));

            exportClient.RelyingParty = new ImportExportRelyingParty()
            {
                Realm = relyingParty.Realm,
                TokenType = relyingParty.TokenType,
                SignatureAlgorithm = relyingParty.SignatureAlgorithm,
                DigestAlgorithm = relyingParty.DigestAlgorithm,
                SamlNameIdentifierFormat = relyingParty.SamlNameIdentifierFormat,
                ClaimMappings = relyingParty.ClaimMapping?.Select(cm => new KeyValuePair<string, string>(cm.OriginalClaimType, cm.NewClaimType))
                                         .ToList()
            };
        }

        /// <summary>
        /// Materialises the result with ToList, so the source sequence is enumerated once, during
        /// this call, and later changes to it do not show in the result. A null argument makes
        /// Select throw ArgumentNullException.
        /// </summary>
        public IEnumerable<ImportExportClaimType> MapClaimTypes(IEnumerable<GalviZaClaimType> claimTypes)
        {
            return claimTypes.Select(claimType => new ImportExportClaimType()
            {
                RuleValidationFailureDescription = claimType.RuleValidationFailureDescription ,
                Name = claimType.Name,
                Description = claimType.Description,
                Required = claimType.Required,
                Reserved = claimType.Reserved ,
                Rule = claimType.Rule,
                UserEditable = claimType.UserEditable,
                ValueType = (int)claimType.ValueType
            }).ToList();
        }
    }
}
