using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders.Serializers.Entities;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;

namespace Cydetra.DynamicAuthenticationProviders.Saml.Serializers.Entities;

/// <summary>
/// The storable settings of Saml2pAuthenticationOptions (no events, configuration manager or
/// licence). The service and identity provider options are kept whole; their certificates and
/// endpoints go through the SAML converters.
/// </summary>
public class Saml2pAuthenticationOptionsLite : RemoteAuthenticationOptionsLite
{
	public Saml2pAuthenticationOptionsLite()
	{
	}

	public Saml2pAuthenticationOptionsLite(Saml2pAuthenticationOptions? options) : base(options)
	{
		if (options is null)
		{
			return;
		}

		ServiceProviderOptions = options.ServiceProviderOptions;
		IdentityProviderOptions = options.IdentityProviderOptions;
		AllowedIdPs = options.AllowedIdPs;
		IdentityProviderMetadataRefreshInterval = options.IdentityProviderMetadataRefreshInterval;
		IdentityProviderMetadataAddress = options.IdentityProviderMetadataAddress;
		IdentityProviderMetadataRequireHttps = options.IdentityProviderMetadataRequireHttps;
		RequireValidMetadataSignature = options.RequireValidMetadataSignature;
		TimeComparisonTolerance = options.TimeComparisonTolerance;
		ThrowOnLogoutErrors = options.ThrowOnLogoutErrors;
		ForceAuthentication = options.ForceAuthentication;
		ProtocolBinding = options.ProtocolBinding;
		NameIdClaimType = options.NameIdClaimType;
		AllowIdpInitiatedSso = options.AllowIdpInitiatedSso;
		AllowedIdpInitiatedRelayStates = options.AllowedIdpInitiatedRelayStates;
		IdPInitiatedSsoCompletionPath = options.IdPInitiatedSsoCompletionPath;
		SamlCspOptions = options.SamlCspOptions;
		SigningOptions = options.SigningOptions;
		SignOutScheme = options.SignOutScheme;
		SkipUnrecognizedRequests = options.SkipUnrecognizedRequests;
		SkipAuthnContextCheck = options.SkipAuthnContextCheck;
		RequireSignedLogoutRequests = options.RequireSignedLogoutRequests;
		RequireSignedLogoutResponses = options.RequireSignedLogoutResponses;
		RequireAuthenticatedUserForLogoutRequests = options.RequireAuthenticatedUserForLogoutRequests;
		NameIdPolicy = options.NameIdPolicy;
		LogSamlMessages = options.LogSamlMessages;
		IdPSessionIndexClaimType = options.IdPSessionIndexClaimType;
		SignedOutCallbackPath = options.SignedOutCallbackPath;
		ArtifactResolutionService = options.ArtifactResolutionService;
		ArtifactLifeTime = options.ArtifactLifeTime;
		ArtifactDeliveryBindingType = options.ArtifactDeliveryBindingType;
		RequireSignedArtifactResolveRequests = options.RequireSignedArtifactResolveRequests;
		RequireSignedArtifactResponses = options.RequireSignedArtifactResponses;
		RequireSamlMessageDestination = options.RequireSamlMessageDestination;
		MessageTrustLength = options.MessageTrustLength;
	}

	public SpOptions? ServiceProviderOptions { get; set; }
	public IdpOptions? IdentityProviderOptions { get; set; }
	public ICollection<string>? AllowedIdPs { get; set; }
	public TimeSpan? IdentityProviderMetadataRefreshInterval { get; set; }
	public string? IdentityProviderMetadataAddress { get; set; }
	public bool? IdentityProviderMetadataRequireHttps { get; set; }
	public bool? RequireValidMetadataSignature { get; set; }
	public int? TimeComparisonTolerance { get; set; }
	public bool? ThrowOnLogoutErrors { get; set; }
	public bool? ForceAuthentication { get; set; }
	public string? ProtocolBinding { get; set; }
	public string? NameIdClaimType { get; set; }
	public bool? AllowIdpInitiatedSso { get; set; }
	public ICollection<string>? AllowedIdpInitiatedRelayStates { get; set; }
	public PathString? IdPInitiatedSsoCompletionPath { get; set; }
	public SamlCspOptions? SamlCspOptions { get; set; }
	public SigningOptions? SigningOptions { get; set; }
	public string? SignOutScheme { get; set; }
	public bool? SkipUnrecognizedRequests { get; set; }
	public bool? SkipAuthnContextCheck { get; set; }
	public bool? RequireSignedLogoutRequests { get; set; }
	public bool? RequireSignedLogoutResponses { get; set; }
	public bool? RequireAuthenticatedUserForLogoutRequests { get; set; }
	public NameIdPolicy? NameIdPolicy { get; set; }
	public bool? LogSamlMessages { get; set; }
	public string? IdPSessionIndexClaimType { get; set; }
	public PathString? SignedOutCallbackPath { get; set; }
	public PathString? ArtifactResolutionService { get; set; }
	public TimeSpan? ArtifactLifeTime { get; set; }
	public string? ArtifactDeliveryBindingType { get; set; }
	public bool? RequireSignedArtifactResolveRequests { get; set; }
	public bool? RequireSignedArtifactResponses { get; set; }
	public bool? RequireSamlMessageDestination { get; set; }
	public TimeSpan? MessageTrustLength { get; set; }

	/// <summary>
	/// New options with the set members laid over the defaults.
	/// </summary>
	public Saml2pAuthenticationOptions ToOptions()
	{
		var options = new Saml2pAuthenticationOptions();
		base.ToOptions(options);

		options.ServiceProviderOptions = ServiceProviderOptions ?? options.ServiceProviderOptions;
		options.IdentityProviderOptions = IdentityProviderOptions ?? options.IdentityProviderOptions;
		options.AllowedIdPs = AllowedIdPs ?? options.AllowedIdPs;
		options.IdentityProviderMetadataRefreshInterval = IdentityProviderMetadataRefreshInterval ?? options.IdentityProviderMetadataRefreshInterval;
		options.IdentityProviderMetadataAddress = IdentityProviderMetadataAddress ?? options.IdentityProviderMetadataAddress;
		options.IdentityProviderMetadataRequireHttps = IdentityProviderMetadataRequireHttps ?? options.IdentityProviderMetadataRequireHttps;
		options.RequireValidMetadataSignature = RequireValidMetadataSignature ?? options.RequireValidMetadataSignature;
		options.TimeComparisonTolerance = TimeComparisonTolerance ?? options.TimeComparisonTolerance;
		options.ThrowOnLogoutErrors = ThrowOnLogoutErrors ?? options.ThrowOnLogoutErrors;
		options.ForceAuthentication = ForceAuthentication ?? options.ForceAuthentication;
		options.ProtocolBinding = ProtocolBinding ?? options.ProtocolBinding;
		options.NameIdClaimType = NameIdClaimType ?? options.NameIdClaimType;
		options.AllowIdpInitiatedSso = AllowIdpInitiatedSso ?? options.AllowIdpInitiatedSso;
		options.AllowedIdpInitiatedRelayStates = AllowedIdpInitiatedRelayStates ?? options.AllowedIdpInitiatedRelayStates;
		options.IdPInitiatedSsoCompletionPath = IdPInitiatedSsoCompletionPath ?? options.IdPInitiatedSsoCompletionPath;
		options.SamlCspOptions = SamlCspOptions ?? options.SamlCspOptions;
		options.SigningOptions = SigningOptions ?? options.SigningOptions;
		options.SignOutScheme = SignOutScheme ?? options.SignOutScheme;
		options.SkipUnrecognizedRequests = SkipUnrecognizedRequests ?? options.SkipUnrecognizedRequests;
		options.SkipAuthnContextCheck = SkipAuthnContextCheck ?? options.SkipAuthnContextCheck;
		options.RequireSignedLogoutRequests = RequireSignedLogoutRequests ?? options.RequireSignedLogoutRequests;
		options.RequireSignedLogoutResponses = RequireSignedLogoutResponses ?? options.RequireSignedLogoutResponses;
		options.RequireAuthenticatedUserForLogoutRequests = RequireAuthenticatedUserForLogoutRequests ?? options.RequireAuthenticatedUserForLogoutRequests;
		options.NameIdPolicy = NameIdPolicy ?? options.NameIdPolicy;
		options.LogSamlMessages = LogSamlMessages ?? options.LogSamlMessages;
		options.IdPSessionIndexClaimType = IdPSessionIndexClaimType ?? options.IdPSessionIndexClaimType;
		options.SignedOutCallbackPath = SignedOutCallbackPath ?? options.SignedOutCallbackPath;
		options.ArtifactResolutionService = ArtifactResolutionService ?? options.ArtifactResolutionService;
		options.ArtifactLifeTime = ArtifactLifeTime ?? options.ArtifactLifeTime;
		options.ArtifactDeliveryBindingType = ArtifactDeliveryBindingType ?? options.ArtifactDeliveryBindingType;
		options.RequireSignedArtifactResolveRequests = RequireSignedArtifactResolveRequests ?? options.RequireSignedArtifactResolveRequests;
		options.RequireSignedArtifactResponses = RequireSignedArtifactResponses ?? options.RequireSignedArtifactResponses;
		options.RequireSamlMessageDestination = RequireSamlMessageDestination ?? options.RequireSamlMessageDestination;
		options.MessageTrustLength = MessageTrustLength ?? options.MessageTrustLength;

		return options;
	}
}
