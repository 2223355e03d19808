/*
 * Maps identity server configuration entities into import/export transfer objects: clients with
 * their extended records, SAML service providers, WS-Federation relying parties, API and identity
 * resources, and claim types. One ImportExportClient is filled across several calls. MapClient
 * sets the base fields and clears RelyingParty and ServiceProvider, so MapServiceProvider or
 * MapRelyingParty must run after it for their results to survive. Client secrets, resource secrets
 * and certificates are not copied here; only Had* flags record whether any existed. The resource
 * and claim type mappers build and return new objects instead of filling one passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using IdentityServer4.Saml.EntityFramework.Entities;
using Cydetra.WsFederation.EntityFramework.Entities;
using AccessTokenType = Duende.IdentityServer.Models.AccessTokenType;
using TokenExpiration = Duende.IdentityServer.Models.TokenExpiration;
using TokenUsage = Duende.IdentityServer.Models.TokenUsage;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers
{
    public class ExportClientMapper : IExportClientMapper
    {
        #region Public Methods

        /// <summary>
        /// Copies the base client entity into exportClient field by field, flattening child entity
        /// collections into plain strings or key/value pairs.
        /// </summary>
        public void MapClient(Client client,
            ImportExportClient exportClient)
        {
            if (exportClient == null)
            {
                throw new ArgumentNullException(nameof(ImportExportClient));
            }

            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            exportClient.ClientName = client.ClientName;
            exportClient.AlwaysIncludeUserClaimsInIdToken = client.AlwaysIncludeUserClaimsInIdToken;
            // The entity stores these settings as integers, and the casts map them to enum members
            // by numeric value. An integer outside the enum's defined members still casts without
            // error and is carried into the export as is.
            exportClient.AccessTokenType = (AccessTokenType) client.AccessTokenType;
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
            exportClient.RefreshTokenExpiration = (TokenExpiration) client.RefreshTokenExpiration;
            exportClient.RefreshTokenUsage = (TokenUsage) client.RefreshTokenUsage;
            exportClient.RequireClientSecret = client.RequireClientSecret;
            exportClient.RequireConsent = client.RequireConsent;
            exportClient.RequirePkce = client.RequirePkce;
            exportClient.SlidingRefreshTokenLifetime = client.SlidingRefreshTokenLifetime;
            // A null child collection becomes a null list here, not an empty one. Readers of the
            // export must handle both cases.
            exportClient.AllowedGrantTypes =
                client.AllowedGrantTypes?.Select(gt => gt.GrantType).ToList();
            exportClient.AllowedCorsOrigins =
                client.AllowedCorsOrigins?.Select(co => co.Origin).ToList();
            exportClient.AllowedScopes =
                client.AllowedScopes?.Select(s => s.Scope).ToList();
            // The entity keeps algorithms as one comma-separated string, so "RS256,ES256" becomes
            // ["RS256", "ES256"]. Entries are not trimmed, so "RS256, ES256" yields " ES256". A
            // null string gives an empty list rather than null.
            exportClient.AllowedIdentityTokenSigningAlgorithms = client.AllowedIdentityTokenSigningAlgorithms != null
                ? client.AllowedIdentityTokenSigningAlgorithms.Split(",").ToList()
                : new List<string>();
            // Kept as a list of pairs rather than a dictionary, so several claims with the same
            // type all survive.
            exportClient.Claims =
                client.Claims?.Select(c => new KeyValuePair<string, string>(c.Type, c.Value)).ToList();
            exportClient.IdentityProviderRestrictions =
                client.IdentityProviderRestrictions?.Select(ipr => ipr.Provider).ToList();
            exportClient.PostLogoutRedirectUris =
                client.PostLogoutRedirectUris?.Select(plru => plru.PostLogoutRedirectUri).ToList();
            // A list of pairs also keeps duplicate property keys. The resource mappers below use
            // ToDictionary instead, which throws on a duplicate key.
            exportClient.Properties =
                client.Properties?.Select(p => new KeyValuePair<string, string>(p.Key, p.Value)).ToList();
            exportClient.RedirectUris =
                client.RedirectUris?.Select(ru => ru.RedirectUri).ToList();
            // Both are reset so that a reused exportClient carries no stale SAML or WS-Federation
            // data. This is why the protocol-specific mappers have to be called after this method.
            exportClient.RelyingParty = null;
            exportClient.ServiceProvider = null;
            // With a null collection, Count is null, and null > 0 is false, so HadSecrets becomes
            // false. Only a non-empty collection gives true.
            exportClient.HadSecrets = client.ClientSecrets?.Count > 0;
        }

        /// <summary>
        /// Overlays the extended client record onto an exportClient already filled by MapClient.
        /// </summary>
        public void MapExtendedClient(ExtendedClient extendedClient,
            ImportExportClient exportClient)
        {
            if (exportClient == null)
            {
                throw new ArgumentNullException(nameof(ImportExportClient));
            }

            if (extendedClient == null)
            {
                throw new ArgumentNullException(nameof(ExtendedClient));
            }

            exportClient.Id = extendedClient.Id;
            // This overwrites the Description set by MapClient, so the order of the two calls
            // decides which description is exported.
            exportClient.Description = extendedClient.Description;
            // A missing ClientType is exported as the default value of its type rather than as
            // null.
            exportClient.ClientType = extendedClient.ClientType.GetValueOrDefault();
            exportClient.Reserved = extendedClient.Reserved;
        }

        public void MapServiceProvider(ServiceProvider serviceProvider,
            ImportExportClient exportClient)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            if (exportClient == null)
            {
                throw new ArgumentNullException(nameof(exportClient));
            }

            // Each call builds a new ImportExportServiceProvider and replaces any earlier one on
            // exportClient.
            exportClient.ServiceProvider = new ImportExportServiceProvider
            {
                AssertionConsumerServices =
                    serviceProvider.AssertionConsumerServices?.Select(MapExportSamlService).ToList(),
                ClaimMappings = serviceProvider.ClaimsMapping?.Select(cm => new KeyValuePair<string, string>(cm.OriginalClaimType, cm.NewClaimType)).ToList(),
                EncryptAssertions = serviceProvider.EncryptAssertions,
                RequireSamlMessageDestination = serviceProvider.RequireSamlMessageDestination,
                RequireAuthenticationRequestsSigned = serviceProvider.RequireAuthenticationRequestsSigned,
                SignAssertions = serviceProvider.SignAssertions,
                AllowIdpInitiatedSso = serviceProvider.AllowIdpInitiatedSso,
                SingleLogoutServices = serviceProvider.SingleLogoutServices?.Select(MapExportSamlService).ToList(),
                HadCertificates = serviceProvider.EncryptionCertificate?.Length > 0 ||
                                    serviceProvider.SigningCertificates?.Count > 0
            };
        }

        /// <summary>
        /// Builds the export form of an API resource together with the scopes the caller has linked
        /// to it. A null linkedScopes gives an empty Scopes list.
        /// </summary>
        public ImportExportProtectedResource MapProtectedResources(ApiResource apiResource, List<ApiScope> linkedScopes)
        {
            if (apiResource == null)
            {
                throw new ArgumentNullException(nameof(apiResource));
            }

            var protectedResource = new ImportExportProtectedResource
            {
                Name = apiResource.Name,
                DisplayName = apiResource.DisplayName,
                Description = apiResource.Description,
                Enabled = apiResource.Enabled,
                RequireResourceIndicator = apiResource.RequireResourceIndicator,
                NonEditable = apiResource.NonEditable,
                HadSecrets = apiResource.Secrets.Count > 0,
                AllowedClaims = apiResource.UserClaims?.Select(uc => uc.Type).ToList() ?? new List<string>(),
                Properties = apiResource.Properties?.ToDictionary(x => x.Key, x => x.Value) ?? new Dictionary<string, string>(),
                AllowedAccessTokenSigningAlgorithms = apiResource.AllowedAccessTokenSigningAlgorithms != null
                    ? apiResource.AllowedAccessTokenSigningAlgorithms.Split(",").ToList()
                    : new List<string>(),
                Scopes = linkedScopes?.Select(s => new ImportExportScope
                    {
                        Description = s.Description,
                        Name = s.Name,
                        DisplayName = s.DisplayName,
                        Required = s.Required,
                        Emphasize = s.Emphasize,
                        ShowInDiscoveryDocument = s.ShowInDiscoveryDocument,
                        UserClaims = s.UserClaims?.Select(uc => uc.Type).ToList(),
                        Properties = s.Properties?.ToDictionary(x => x.Key, x => x.Value)
                    }).ToList() ?? new List<ImportExportScope>()
            };

            return protectedResource;
        }

        /// <summary>
        /// identityResource has no null check, so a null argument fails with a
        /// NullReferenceException when its first property is read.
        /// </summary>
        public ImportExportIdentityResource MapIdentityResource(IdentityResource identityResource)
        {
            var exportIdentityResource = new ImportExportIdentityResource
            {
                Name = identityResource.Name,
                AllowedClaims = identityResource.UserClaims?.Select(x => x.Type).ToList(),
                Description = identityResource.Description,
                DisplayName = identityResource.DisplayName,
                Emphasize = identityResource.Emphasize,
                Enabled = identityResource.Enabled,
                NonEditable = identityResource.NonEditable,
                Required = identityResource.Required,
                ShowInDiscoveryDocument = identityResource.ShowInDiscoveryDocument,
                Properties = identityResource.Properties?.ToDictionary(x => x.Key, x => x.Value) ?? new Dictionary<string, string>()
            };

            return exportIdentityResource;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The two overloads copy the same four fields, because both SAML endpoint kinds share one
        /// export shape.
        /// </summary>
        private ImportExportSamlService MapExportSamlService(SingleLogoutService singleLogoutService)
        {
            return new ImportExportSamlService
            {
                Binding = singleLogoutService.Binding,
                IsDefault = singleLogoutService.IsDefault,
                Index = singleLogoutService.Index,
                Location = singleLogoutService.Location
            };
        }

        private ImportExportSamlService MapExportSamlService(AssertionConsumerService consumerService)
        {
            return new ImportExportSamlService
            {
                Binding = consumerService.Binding,
                IsDefault = consumerService.IsDefault,
                Index = consumerService.Index,
                Location = consumerService.Location
            };
        }

        /// <summary>
        /// Creates a new ImportExportRelyingParty on exportClient and replaces whatever MapClient
        /// or an earlier call left there.
        /// </summary>
        public void MapRelyingParty(RelyingParty relyingParty, ImportExportClient exportClient)
        {
            if (exportClient == null)
            {
                throw new ArgumentNullException(nameof(ImportExportClient));
            }

            if (relyingParty == null)
            {
                throw new ArgumentNullException(nameof(RelyingParty));
            }

            exportClient.RelyingParty = new ImportExportRelyingParty
            {
                Realm = relyingParty.Realm,
                TokenType = relyingParty.TokenType,
                SignatureAlgorithm = relyingParty.SignatureAlgorithm,
                DigestAlgorithm = relyingParty.DigestAlgorithm,
                SamlNameIdentifierFormat = relyingParty.SamlNameIdentifierFormat,
                ClaimMappings = relyingParty.ClaimMapping?.Select(cm =>
                        new KeyValuePair<string, string>(cm.OriginalClaimType, cm.NewClaimType))
                    .ToList()
            };
        }
        #endregion

        /// <summary>
        /// Converts claim types eagerly via ToList, so the source is enumerated once during this
        /// call. A null claimTypes makes Select throw ArgumentNullException.
        /// </summary>
        public IEnumerable<ImportExportClaimType> MapClaimTypes(IEnumerable<GalviZaClaimType> claimTypes)
        {
            return
                claimTypes.Select(claimType => new ImportExportClaimType
                {
                    RuleValidationFailureDescription = claimType.RuleValidationFailureDescription,
                    Name = claimType.Name,
                    Description = claimType.Description,
                    Required = claimType.Required,
                    Reserved = claimType.Reserved,
                    Rule = claimType.Rule,
                    UserEditable = claimType.UserEditable,
                    ValueType = (int)claimType.ValueType
                }).ToList();
        }
    }
}
