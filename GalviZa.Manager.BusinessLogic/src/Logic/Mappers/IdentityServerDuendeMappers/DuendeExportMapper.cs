/*
 * Copies identity-server configuration objects (OAuth/OpenID clients, SAML service providers,
 * WS-Federation relying parties, API and identity resources, and claim types) into the
 * import/export transfer shapes. MapClient fills a caller-supplied ImportExportClient and clears
 * its SAML and WS-Federation sections, while MapServiceProvider and MapRelyingParty attach those
 * sections to the same object. Those two must therefore run after MapClient, or MapClient resets
 * their work to null. Source collections are copied into new lists or dictionaries. Secrets and
 * certificates are not copied; only flags record whether any existed. The resource and claim-type
 * methods build and return new objects instead of filling one passed in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers
{
    /// <summary>
    /// Stateless: it has no fields, so one instance can map any number of objects in any order,
    /// apart from the MapClient-first rule above.
    /// </summary>
    public class DuendeExportMapper : IExportClientMapper
    {
        /// <summary>
        /// Both arguments must be non-null. exportClient is checked first, so when both are null
        /// the exception reports "ImportExportClient", not the client.
        /// </summary>
        public void MapClient(Client client, ImportExportClient exportClient)
        {
            if (exportClient == null)
            {
                throw new System.ArgumentNullException("ImportExportClient");
            }

            if (client == null) 
            {
                throw new System.ArgumentNullException(nameof(client));
            }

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
            // A null source collection gives a null target list here, not an empty one. The
            // signing-algorithm list two lines down is the exception: a null source there gives an
            // empty list.
            exportClient.AllowedGrantTypes = client.AllowedGrantTypes?.ToList();
            exportClient.AllowedCorsOrigins = client.AllowedCorsOrigins?.ToList();
            exportClient.AllowedScopes = client.AllowedScopes?.ToList();
            exportClient.AllowedIdentityTokenSigningAlgorithms = client.AllowedIdentityTokenSigningAlgorithms==null?new List<string>():client.AllowedIdentityTokenSigningAlgorithms.ToList();
            // Each claim becomes a Type/Value pair in a list, so duplicate types survive. Two
            // "role" claims with values "a" and "b" give two pairs.
            exportClient.Claims = client.Claims?.Select(c => new KeyValuePair<string, string>(c.Type, c.Value)).ToList();
            exportClient.IdentityProviderRestrictions = client.IdentityProviderRestrictions?.ToList();
            exportClient.PostLogoutRedirectUris = client.PostLogoutRedirectUris?.ToList();
            // Properties become key/value pairs in a list rather than a dictionary, in the
            // source's enumeration order.
            exportClient.Properties = client.Properties?.Select(p => new KeyValuePair<string, string>(p.Key, p.Value)).ToList();
            exportClient.RedirectUris = client.RedirectUris?.ToList();
            // Both sections are reset so an export object reused for another client keeps no stale
            // protocol section. MapServiceProvider or MapRelyingParty fill them afterwards when
            // the client has one.
            exportClient.RelyingParty = null;
            exportClient.ServiceProvider = null;

            // With a null collection, Count lifts to a null int?, and null > 0 is false. So null
            // or empty gives false, and two secrets give true.
            exportClient.HadSecrets = client.ClientSecrets?.Count > 0;
            // The cast throws InvalidCastException when client is not a DuendeClient. By then
            // every field above has already been written, so exportClient is left partly filled.
            exportClient.CibaLifetime = ((DuendeClient)client).CibaLifetime;
            exportClient.PollingInterval = ((DuendeClient)client).PollingInterval;
        }

        /// <summary>
        /// Overwrites only exportClient.ServiceProvider. Any earlier value is replaced, and the
        /// client fields set by MapClient are untouched.
        /// </summary>
        public void MapServiceProvider(ServiceProvider serviceProvider, ImportExportClient exportClient)
        {
            if (serviceProvider == null) throw new System.ArgumentNullException(nameof(serviceProvider));
            if (exportClient == null) throw new System.ArgumentNullException("exportClient");

            // Each Select passes a method group, and the compiler picks the MapExportSamlService
            // overload that matches the element type of that collection. A null service collection
            // stays null in the export.
            exportClient.ServiceProvider = new ImportExportServiceProvider()
            {
                AssertionConsumerServices = serviceProvider.AssertionConsumerServices?.Select(MapExportSamlService).ToList(),
                ClaimMappings = serviceProvider.ClaimsMapping?.Select(cm => new KeyValuePair<string, string>(cm.OriginalClaimType, cm.NewClaimType)).ToList(),
                EncryptAssertions = serviceProvider.EncryptAssertions,
                RequireSamlMessageDestination = serviceProvider.RequireSamlMessageDestination,
                RequireAuthenticationRequestsSigned = serviceProvider.RequireAuthenticationRequestsSigned,
                SignAssertions = serviceProvider.SignAssertions,
                AllowIdpInitiatedSso = serviceProvider.AllowIdpInitiatedSso,
                SingleLogoutServices = serviceProvider.SingleLogoutServices?.Select(MapExportSamlService).ToList(),
                ArtifactResolutionServices = serviceProvider.ArtifactResolutionServices?.Select(MapExportSamlService).ToList(),
                HadCertificates = (serviceProvider.EncryptionCertificate != null && serviceProvider.EncryptionCertificate.Length > 0) ||
                                  (serviceProvider.SigningCertificates?.Count > 0),
                NameIdentifierFormat = serviceProvider.NameIdentifierFormat,
                ArtifactDeliveryBindingType = serviceProvider.ArtifactDeliveryBindingType,
                RequireSignedArtifactResponses = serviceProvider.RequireSignedArtifactResponses,
                RequireSignedArtifactResolveRequests = serviceProvider.RequireSignedArtifactResolveRequests,
            };
        }

        /// <summary>
        /// Returns a new object rather than filling one in. The caller supplies the scopes linked
        /// to the resource; null linkedScopes gives an empty Scopes list.
        /// </summary>
        public ImportExportProtectedResource MapProtectedResources(ApiResource apiResource, List<Scope> linkedScopes)
        {
            if (apiResource == null)
            {
                throw new System.ArgumentNullException(nameof(apiResource));
            }
            // Reads the Duende-specific members, RequireResourceIndicator and
            // AllowedAccessTokenSigningAlgorithms, through a DuendeApiResource view of the
            // resource.
            var apiRes = apiResource as DuendeApiResource;
            // Resource-level UserClaims, Properties and signing algorithms turn null into empty
            // collections. Per-scope UserClaims and Properties stay null when their source is
            // null. ToDictionary throws ArgumentException if a properties source repeats a key.
            return new ImportExportProtectedResource
            {
                Name = apiRes.Name,
                DisplayName = apiRes.DisplayName,
                Description = apiRes.Description,
                Enabled = apiRes.Enabled,
                RequireResourceIndicator = apiRes.RequireResourceIndicator,
                NonEditable = apiRes.NonEditable,
                HadSecrets = apiRes.ApiSecrets.Count > 0,
                AllowedClaims =
                    apiRes.UserClaims == null
                        ? new List<string>()
                        : apiRes.UserClaims.Select(uc => uc).ToList(),
                Properties = apiRes.Properties == null
                    ? new Dictionary<string, string>()
                    : apiRes.Properties.ToDictionary(x => x.Key, x => x.Value),
                AllowedAccessTokenSigningAlgorithms = apiRes.AllowedAccessTokenSigningAlgorithms == null
                    ? new List<string>()
                    : apiRes.AllowedAccessTokenSigningAlgorithms.ToList(),
                Scopes =linkedScopes==null? new List<ImportExportScope>()
                    : linkedScopes.Select(s =>
                        new ImportExportScope()
                        {
                            Description = s.Description,
                            Name = s.Name,
                            DisplayName = s.DisplayName,
                            Required = s.Required,
                            Emphasize = s.Emphasize,
                            ShowInDiscoveryDocument = s.ShowInDiscoveryDocument,
                            UserClaims = s.UserClaims?.Select(uc => uc).ToList(),
                            Properties = s.Properties?.ToDictionary(x=>x.Key, x=>x.Value)
                        }).ToList()
            };
        }

        /// <summary>
        /// Has no null check on identityResource. AllowedClaims stays null for null UserClaims,
        /// while null Properties becomes an empty dictionary, so consumers see both shapes.
        /// </summary>
        public ImportExportIdentityResource MapIdentityResource(IdentityResource identityResource)
        {
            return new ImportExportIdentityResource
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
                Properties = identityResource.Properties == null
                    ? new Dictionary<string, string>()
                    : identityResource.Properties.ToDictionary(x => x.Key, x => x.Value)
            };
        }

        /// <summary>
        /// The three MapExportSamlService overloads copy the same four members (binding, default
        /// flag, index, location) into one shared export shape. The SAML endpoint kind is then
        /// known only from the list the result lands in.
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

        /// <summary>
        /// Used for AssertionConsumerServices; same field copy as the single-logout overload.
        /// </summary>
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
        /// Used for ArtifactResolutionServices; same field copy as the other two overloads.
        /// </summary>
        private ImportExportSamlService MapExportSamlService(ArtifactResolutionService artifactResolutionService)
        {
            return new ImportExportSamlService
            {
                Binding = artifactResolutionService.Binding,
                IsDefault = artifactResolutionService.IsDefault,
                Index = artifactResolutionService.Index,
                Location = artifactResolutionService.Location
            };
        }


        /// <summary>
        /// exportClient is validated before relyingParty, and the two exceptions report the names
        /// "ImportExportClient" and "RelyingParty".
        /// </summary>
        public void MapRelyingParty(RelyingParty relyingParty, ImportExportClient exportClient)
        {
            if (exportClient == null)
            {
                throw new System.ArgumentNullException("ImportExportClient");
            }

            if (relyingParty == null)
            {
                throw new System.ArgumentNullException("RelyingParty");
            }

            // Claim mappings become OriginalClaimType to NewClaimType pairs in a list, so one
            // original type may appear more than once. A null ClaimMapping stays null.
            var toReturn = new ImportExportRelyingParty
            {
                Realm = relyingParty.Realm,
                TokenType = relyingParty.TokenType,
                SignatureAlgorithm = relyingParty.SignatureAlgorithm,
                DigestAlgorithm = relyingParty.DigestAlgorithm,
                ClaimMappings = relyingParty.ClaimMapping?.Select(cm => new KeyValuePair<string, string>(cm.OriginalClaimType, cm.NewClaimType)).ToList(),
                SamlNameIdentifierFormat = relyingParty.SamlNameIdentifierFormat
            };
            // Assigned only after the whole relying party is built. An exception while mapping
            // leaves any earlier exportClient.RelyingParty in place.
            exportClient.RelyingParty = toReturn;
        }

        /// <summary>
        /// ToList evaluates the projection immediately, so later changes to the source sequence do
        /// not affect the result. A null claimTypes makes LINQ Select throw ArgumentNullException.
        /// </summary>
        public IEnumerable<ImportExportClaimType> MapClaimTypes(IEnumerable<ISSOClaimType> claimTypes)
        {
            return claimTypes.Select(claimType => new ImportExportClaimType
            {
                RuleValidationFailureDescription = claimType.RegularExpressionValidationFailureDescription,
                Name = claimType.Name,
                Description = claimType.Description,
                Required = claimType.IsRequired,
                Reserved = claimType.IsReserved,
                Rule = claimType.RegularExpressionValidationRule,
                UserEditable = claimType.IsUserEditable,
                ValueType = (int)claimType.ValueType
            }).ToList();
        }
    }
}
