/*
 * Copies clients, SAML service providers, WS-Federation relying parties, API resources, identity
 * resources and claim types into import/export objects. MapClient fills an existing
 * ImportExportClient and resets its RelyingParty and ServiceProvider parts. MapServiceProvider and
 * MapRelyingParty then attach a protocol part to that same object, so they must run after
 * MapClient or their result is cleared. Secret and certificate values are never copied; HadSecrets
 * and HadCertificates flags record only whether any existed. The other methods return new export
 * objects built from their inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using ApiResource = GalviZa.Manager.BusinessLogic.Entities.Services.ApiResource;
using Client = GalviZa.Manager.BusinessLogic.Entities.Client;
using IdentityResource = GalviZa.Manager.BusinessLogic.Entities.Services.IdentityResource;
using RelyingParty = Cydetra.WsFederation.EntityFramework.Entities.RelyingParty;
using ServiceProvider = Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.ServiceProvider;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers
{
	public class DuendeExportMapper : IExportClientMapper
	{
		/// <summary>
		/// Writes every field straight onto the caller's exportClient rather than returning a new
		/// object, so the caller owns it and can pass it on to the SAML or WS-Federation mappers
		/// afterwards.
		/// </summary>
		public void MapClient(Client client, ImportExportClient exportClient)
		{
			// The target is checked before the source, so when both are null the error names the
			// export object.
			if (exportClient == null)
			{
				throw new ArgumentNullException("ImportExportClient");
			}
			if (client == null)
			{
				throw new ArgumentNullException("client");
			}
			//ClientType
			exportClient.ClientType = client.ClientType;
			//ClientName
			exportClient.ClientName = client.ClientName;
			//AccessTokenType
			exportClient.AccessTokenType = client.AccessTokenType;
			//UserCodeType
			exportClient.UserCodeType = client.UserCodeType;
			//NonEditable
			exportClient.NonEditable = client.NonEditable;
			//UpdateAccessTokenClaimsOnRefresh
			exportClient.UpdateAccessTokenClaimsOnRefresh = client.UpdateAccessTokenClaimsOnRefresh;
			//AbsoluteRefreshTokenLifetime
			exportClient.AbsoluteRefreshTokenLifetime = client.AbsoluteRefreshTokenLifetime;
			//AccessTokenLifetime
			exportClient.AccessTokenLifetime = client.AccessTokenLifetime;
			//AllowAccessTokensViaBrowser
			exportClient.AllowAccessTokensViaBrowser = client.AllowAccessTokensViaBrowser;
			//AllowOfflineAccess
			exportClient.AllowOfflineAccess = client.AllowOfflineAccess;
			//AllowPlainTextPkce
			exportClient.AllowPlainTextPkce = client.AllowPlainTextPkce;
			//AllowRememberConsent
			exportClient.AllowRememberConsent = client.AllowRememberConsent;
			//AlwaysSendClientClaims
			exportClient.AlwaysSendClientClaims = client.AlwaysSendClientClaims;
			//AuthorizationCodeLifetime
			exportClient.AuthorizationCodeLifetime = client.AuthorizationCodeLifetime;
			//BackChannelLogoutSessionRequired
			exportClient.BackChannelLogoutSessionRequired = client.BackChannelLogoutSessionRequired;
			//BackChannelLogoutUri
			exportClient.BackChannelLogoutUri = client.BackChannelLogoutUri;
			//ClientClaimsPrefix
			exportClient.ClientClaimsPrefix = client.ClientClaimsPrefix;
			//ClientId
			exportClient.ClientId = client.ClientId;
			//ClientUri
			exportClient.ClientUri = client.ClientUri;
			//ConsentLifetime
			exportClient.ConsentLifetime = client.ConsentLifetime;
			//Description
			exportClient.Description = client.Description;
			//EnableLocalLogin
			exportClient.EnableLocalLogin = client.EnableLocalLogin;
			//Enabled
			exportClient.Enabled = client.Enabled;
			//FrontChannelLogoutSessionRequired
			exportClient.FrontChannelLogoutSessionRequired = client.FrontChannelLogoutSessionRequired;
			//FrontChannelLogoutUri
			exportClient.FrontChannelLogoutUri = client.FrontChannelLogoutUri;
			//IdentityTokenLifetime
			exportClient.IdentityTokenLifetime = client.IdentityTokenLifetime;
			//IncludeJwtId
			exportClient.IncludeJwtId = client.IncludeJwtId;
			//LogoUri
			exportClient.LogoUri = client.LogoUri;
			//PairWiseSubjectSalt
			exportClient.PairWiseSubjectSalt = client.PairWiseSubjectSalt;
			//ProtocolType
			exportClient.ProtocolType = client.ProtocolType;
			//RefreshTokenExpiration
			exportClient.RefreshTokenExpiration = client.RefreshTokenExpiration;
			//RefreshTokenUsage
			exportClient.RefreshTokenUsage = client.RefreshTokenUsage;
			//RequireClientSecret
			exportClient.RequireClientSecret = client.RequireClientSecret;
			//RequireConsent
			exportClient.RequireConsent = client.RequireConsent;
			//RequirePkce
			exportClient.RequirePkce = client.RequirePkce;
			//SlidingRefreshTokenLifetime
			exportClient.SlidingRefreshTokenLifetime = client.SlidingRefreshTokenLifetime;
			//UserSSOLifetime
			exportClient.UserSSOLifetime = client.UserSsoLifetime;
			//DeviceCodeLifetime
			exportClient.DeviceCodeLifetime = client.DeviceCodeLifetime;
			// Copied like the labelled settings above it; the lists that follow are snapshotted
			// with ToList, so later changes to the client's collections do not reach the export.
			exportClient.AlwaysIncludeUserClaimsInIdToken = client.AlwaysIncludeUserClaimsInIdToken;

			//AllowedGrantTypes
			exportClient.AllowedGrantTypes = client.AllowedGrantTypes?.ToList();
			//AllowedCorsOrigins
			exportClient.AllowedCorsOrigins = client.AllowedCorsOrigins?.ToList();
			//AllowedScopes
			exportClient.AllowedScopes = client.AllowedScopes?.ToList();
			//AllowedIdentityTokenSigningAlgorithms
			exportClient.AllowedIdentityTokenSigningAlgorithms = client.AllowedIdentityTokenSigningAlgorithms == null ? new List<string>() : client.AllowedIdentityTokenSigningAlgorithms.ToList();
			//Claims
			exportClient.Claims = client.Claims?.Select(
				c => new KeyValuePair<string, string>(c.Type, c.Value)).ToList();
			//IdentityProviderRestrictions
			exportClient.IdentityProviderRestrictions = client.IdentityProviderRestrictions?.ToList();
			//PostLogoutRedirectUris
			exportClient.PostLogoutRedirectUris = client.PostLogoutRedirectUris?.ToList();
			//Properties
			exportClient.Properties = client.Properties?.Select(
				p => new KeyValuePair<string, string>(p.Key, p.Value)).ToList();
			//RedirectUris
			exportClient.RedirectUris = client.RedirectUris?.ToList();
			//Secrets
			exportClient.RelyingParty = null;
			// Clearing both protocol parts means an export object reused for another client keeps
			// no earlier SAML or WS-Federation data. MapServiceProvider or MapRelyingParty has to
			// be called after this to set one again.
			exportClient.ServiceProvider = null;
			// With a null ClientSecrets the null-conditional Count is null, and null > 0 is false.
			// For example, no secret list gives false, zero secrets gives false and two secrets
			// gives true.
			exportClient.HadSecrets = client.ClientSecrets?.Count > 0;
			// The cast throws InvalidCastException unless the client's runtime type is
			// DuendeClient, so callers must pass that type. The same cast is needed on the next
			// line for PollingInterval.
			exportClient.CibaLifetime = ((DuendeClient)client).CibaLifetime;
			exportClient.PollingInterval = ((DuendeClient)client).PollingInterval;
		}

		/// <summary>
		/// Always builds a new ImportExportServiceProvider and replaces whatever ServiceProvider
		/// the export object already holds.
		/// </summary>
		public void MapServiceProvider(ServiceProvider serviceProvider, ImportExportClient exportClient)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}
			if (exportClient == null)
			{
				throw new ArgumentNullException("exportClient");
			}
			// The three endpoint lists are left as lazy Select sequences. They read the service
			// provider's collections only when the export is enumerated, unlike ClaimMappings,
			// which is materialized here. HadCertificates is true if either check passes. For
			// example, no encryption certificate but one signing certificate gives true, and a
			// null EncryptionCertificate with no signing certificates gives false.
			exportClient.ServiceProvider = new ImportExportServiceProvider
			                               {
				                               AssertionConsumerServices = serviceProvider.AssertionConsumerServices?.Select(
					                               MapExportSamlService),
				                               ClaimMappings = serviceProvider.ClaimsMapping?.Select(
					                               cm => new KeyValuePair<string, string>(
						                               cm.OriginalClaimType, cm.NewClaimType)).ToList(),
				                               EncryptAssertions = serviceProvider.EncryptAssertions,
				                               RequireSamlMessageDestination
					                               = serviceProvider.RequireSamlMessageDestination,
				                               RequireAuthenticationRequestsSigned
					                               = serviceProvider.RequireAuthenticationRequestsSigned,
				                               SignAssertions = serviceProvider.SignAssertions,
				                               AllowIdpInitiatedSso = serviceProvider.AllowIdpInitiatedSso,
				                               SingleLogoutServices = serviceProvider.SingleLogoutServices?.Select(
					                               MapExportSamlService),
				                               ArtifactResolutionServices
					                               = serviceProvider.ArtifactResolutionServices?.Select(
						                               MapExportSamlService),
				                               HadCertificates = (serviceProvider.EncryptionCertificate?.Length > 0) ||
				                                                 (serviceProvider.SigningCertificates?.Count > 0),
				                               NameIdentifierFormat = serviceProvider.NameIdentifierFormat,
				                               ArtifactDeliveryBindingType
					                               = serviceProvider.ArtifactDeliveryBindingType,
				                               RequireSignedArtifactResponses
					                               = serviceProvider.RequireSignedArtifactResponses,
				                               RequireSignedArtifactResolveRequests
					                               = serviceProvider.RequireSignedArtifactResolveRequests
			                               };
		}

		/// <summary>
		/// Returns a new export object and leaves both inputs unchanged. linkedScopes is supplied
		/// by the caller rather than read from the resource, and a null list exports as no scopes.
		/// </summary>
		public ImportExportProtectedResource MapProtectedResources(ApiResource apiResource, List<Scope> linkedScopes)
		{
			if (apiResource == null)
			{
				throw new ArgumentNullException(nameof(apiResource));
			}
			// With as, a resource of any type other than DuendeApiResource becomes null. The
			// null-forgiving operator below only silences the compiler, so that case throws
			// NullReferenceException when Name is read.
			var resource = apiResource as DuendeApiResource;

			// For the resource itself, null user claims, properties and algorithms become empty
			// collections through []. ToDictionary throws ArgumentException if two properties
			// share a key.
			var ie = new ImportExportProtectedResource()
			{
				Name = resource!.Name,
				DisplayName = resource.DisplayName,
				Description = resource.Description,
				Enabled = resource.Enabled,
				RequireResourceIndicator = resource.RequireResourceIndicator,
				NonEditable = resource.NonEditable,
				HadSecrets = resource.ApiSecrets.Count > 0,
				AllowedClaims = resource.UserClaims == null ? [] : resource.UserClaims.Select(uc => uc).ToList(),
				Properties = resource.Properties == null
					? []
					: resource.Properties.ToDictionary(x => x.Key, x => x.Value),
				AllowedAccessTokenSigningAlgorithms = resource.AllowedAccessTokenSigningAlgorithms == null ? [] : resource.AllowedAccessTokenSigningAlgorithms.ToList(),
				Scopes = linkedScopes == null ? [] : linkedScopes.Select(s =>
				{
					// Within each scope, UserClaims and Properties stay null when the source is
					// null, unlike the resource-level collections, which default to empty.
					var exportScope = new ImportExportScope
					{
						Description = s.Description,
						Name = s.Name,
						DisplayName = s.DisplayName,
						Required = s.Required,
						Emphasize = s.Emphasize,
						ShowInDiscoveryDocument = s.ShowInDiscoveryDocument,
						UserClaims = s.UserClaims?.Select(uc => uc).ToList(),
						Properties = s.Properties?.ToDictionary(x => x.Key, x => x.Value),
					};
					// A fresh ImportExportScope is returned for each linked scope, so scopes
					// shared by several resources are exported as separate copies.
					return exportScope;
				}).ToList()
			};

			// ToList on Scopes has already run, so every scope was copied before the resource is
			// returned.
			return ie;

		}

		/// <summary>
		/// Builds a new export object. A null Properties becomes an empty dictionary, but a null
		/// UserClaims leaves AllowedClaims null.
		/// </summary>
		public ImportExportIdentityResource MapIdentityResource(IdentityResource identityResource)
		{
			// Duplicate property keys make ToDictionary throw ArgumentException, which aborts the
			// whole mapping.
			var ie = new ImportExportIdentityResource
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
			return ie;
		}

		/// <summary>
		/// This overload and the two below it are chosen by the compiler from the element type of
		/// each Select in MapServiceProvider. All three copy the same four endpoint fields into one
		/// shared export shape.
		/// </summary>
		private ImportExportSamlService MapExportSamlService(SingleLogoutService singleLogoutService)
		{
			return new ImportExportSamlService
			       {
				       Binding = singleLogoutService.Binding, IsDefault = singleLogoutService.IsDefault,
				       Index = singleLogoutService.Index, Location = singleLogoutService.Location
			       };
		}

		/// <summary>
		/// Used for assertion consumer endpoints; Index and IsDefault are copied as they are, with
		/// no check that exactly one endpoint is marked default.
		/// </summary>
		private ImportExportSamlService MapExportSamlService(AssertionConsumerService consumerService)
		{
			return new ImportExportSamlService
			       {
				       Binding = consumerService.Binding, IsDefault = consumerService.IsDefault,
				       Index = consumerService.Index, Location = consumerService.Location
			       };
		}

		/// <summary>
		/// Used for artifact resolution endpoints, with the same field copy as the other two
		/// overloads.
		/// </summary>
		private ImportExportSamlService MapExportSamlService(ArtifactResolutionService artifactResolutionService)
		{
			return new ImportExportSamlService
			       {
				       Binding = artifactResolutionService.Binding, IsDefault = artifactResolutionService.IsDefault,
				       Index = artifactResolutionService.Index, Location = artifactResolutionService.Location
			       };
		}

		/// <summary>
		/// Like MapServiceProvider, this attaches its result to the caller's export object instead
		/// of returning it.
		/// </summary>
		public void MapRelyingParty(RelyingParty relyingParty, ImportExportClient exportClient)
		{
			if (exportClient == null)
			{
				// nameof(ImportExportClient) produces the string "ImportExportClient" as the
				// reported parameter name.
				throw new ArgumentNullException(nameof(ImportExportClient));
			}

			if (relyingParty == null)
			{
				// nameof on the alias gives "RelyingParty", which is the name the exception
				// reports.
				throw new ArgumentNullException(nameof(RelyingParty));
			}

			// A null ClaimMapping leaves ClaimMappings null rather than empty. Each mapping
			// becomes an original-to-new claim type pair, and duplicates are kept because a list
			// is used.
			var importExportRelyingParty
				= new ImportExportRelyingParty
				  {
					  Realm = relyingParty.Realm,
					  TokenType = relyingParty.TokenType,
					  SignatureAlgorithm = relyingParty.SignatureAlgorithm,
					  DigestAlgorithm = relyingParty.DigestAlgorithm,
					  ClaimMappings = relyingParty.ClaimMapping?.Select(
							  cm => new KeyValuePair<string, string>(cm.OriginalClaimType, cm.NewClaimType))
						  .ToList(),
					  SamlNameIdentifierFormat = relyingParty.SamlNameIdentifierFormat
				  };

			// Overwrites any relying party already present. Because MapClient resets this
			// property, MapClient must run first.
			exportClient.RelyingParty = importExportRelyingParty;

		}

		/// <summary>
		/// Converts each claim type into a new export object; the input is read once, when ToList
		/// runs.
		/// </summary>
		public IEnumerable<ImportExportClaimType> MapClaimTypes(IEnumerable<Cydetra.CustomIdentity.Interfaces.ISSOClaimType> claimTypes)
		{
			// ValueType is exported as the enum's numeric value, so reordering that enum's members
			// changes the exported numbers. A null claimTypes makes Enumerable.Select throw
			// ArgumentNullException.
			var converted = claimTypes.Select(claimType => new ImportExportClaimType()
													{
														RuleValidationFailureDescription
															= claimType.RegularExpressionValidationFailureDescription,
														Name = claimType.Name,
														Description = claimType.Description,
														Required = claimType.IsRequired,
														Reserved = claimType.IsReserved,
														Rule = claimType.RegularExpressionValidationRule,
														UserEditable = claimType.IsUserEditable,
														ValueType = (int)claimType.ValueType
													}).ToList();
			// The list is already filled, so callers get a fixed snapshot that does not re-read
			// the source when enumerated again.
			return converted;
		}
	}
}
