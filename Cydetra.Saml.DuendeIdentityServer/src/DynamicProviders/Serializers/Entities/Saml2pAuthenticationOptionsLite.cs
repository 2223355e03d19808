/*
 * Turns Saml2pAuthenticationOptions into a shape made only of nullable, settable properties, and
 * turns that shape back into options. The constructor that takes live options copies their values
 * in, and the base class handles its own part in both directions. ToOptions writes each non-null
 * value onto a target and keeps the target's current value wherever the stored one is null, so a
 * stored provider can be laid over defaults or over an instance that is already configured.
 * SamlEndpointLite does the same for a single endpoint and keeps its URL as a string.
 */
using Microsoft.AspNetCore.Http;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities;

/// <summary>
/// Properties are nullable so that an unset value can be told apart from false or zero; ToOptions
/// reads null as "keep the target's value".
/// </summary>
public class Saml2pAuthenticationOptionsLite : RemoteAuthenticationOptionsLite
{
    /// <summary>
    /// Leaves every property null, so ToOptions on such an instance skips the IdP block and changes
    /// nothing else, apart from what the base class sets and making sure the target's
    /// ServiceProviderOptions exists.
    /// </summary>
    public Saml2pAuthenticationOptionsLite() { }

    public Saml2pAuthenticationOptionsLite(Saml2pAuthenticationOptions options) : base(options)
    {
        ServiceProviderOptions = options.ServiceProviderOptions;
        // When the source has no IdP options, IdentityProviderOptions stays null and ToOptions
        // later skips the whole IdP block.
        if (options.IdentityProviderOptions != null)
        {
            // SigningCertificate takes the first entry, or null if the collection is null or
            // empty. SigningCertificates keeps the whole collection, so in ToOptions the Contains
            // check finds that first certificate already present and does not add it again.
            IdentityProviderOptions = new IdpOptionsLite
            {
                EntityId = options.IdentityProviderOptions.EntityId,
                SingleSignOnEndpoint = options.IdentityProviderOptions.SingleSignOnEndpoint,
                SingleLogoutEndpoint = options.IdentityProviderOptions.SingleLogoutEndpoint,
                ArtifactResolutionEndpoint = options.IdentityProviderOptions.ArtifactResolutionEndpoint,
                SigningCertificate = options.IdentityProviderOptions.SigningCertificates?.FirstOrDefault(),
                SigningCertificates = options.IdentityProviderOptions.SigningCertificates
            };
        }
        IdentityProviderMetadataAddress = options.IdentityProviderMetadataAddress;
        IdentityProviderMetadataRefreshInterval = options.IdentityProviderMetadataRefreshInterval;
        IdentityProviderMetadataRequireHttps = options.IdentityProviderMetadataRequireHttps;
        RequireValidMetadataSignature = options.RequireValidMetadataSignature;
        MessageTrustLength = options.MessageTrustLength;
        TimeComparisonTolerance = options.TimeComparisonTolerance;
        ForceAuthentication = options.ForceAuthentication;
        ProtocolBinding = options.ProtocolBinding;
        SignedOutCallbackPath = options.SignedOutCallbackPath;
        NameIdClaimType = options.NameIdClaimType;
        IdPSessionIndexClaimType = options.IdPSessionIndexClaimType;
        IdPInitiatedSsoCompletionPath = options.IdPInitiatedSsoCompletionPath;
        AllowIdpInitiatedSso = options.AllowIdpInitiatedSso;
        SkipUnrecognizedRequests = options.SkipUnrecognizedRequests;
        RequireSignedLogoutRequests = options.RequireSignedLogoutRequests;
        RequireSignedLogoutResponses = options.RequireSignedLogoutResponses;
        RequireAuthenticatedUserForLogoutRequests = options.RequireAuthenticatedUserForLogoutRequests;
        SignOutScheme = options.SignOutScheme;
        AllowedIdPs = options.AllowedIdPs;
        AllowedIdpInitiatedRelayStates = options.AllowedIdpInitiatedRelayStates;
        ThrowOnLogoutErrors = options.ThrowOnLogoutErrors;
        NameIdPolicy = options.NameIdPolicy;
        SamlCspOptions = options.SamlCspOptions;
        SigningOptions = options.SigningOptions;
        // The obsolete property is filled from the same source value as the newer one, so code
        // that reads either name sees the same setting.
        RequireSamlResponseDestination = options.RequireSamlMessageDestination;
        RequireSamlMessageDestination = options.RequireSamlMessageDestination;
        ArtifactLifeTime = options.ArtifactLifeTime;
        ArtifactDeliveryBindingType = options.ArtifactDeliveryBindingType;
        ArtifactResolutionService = options.ArtifactResolutionService;
        RequireSignedArtifactResponses = options.RequireSignedArtifactResponses;
        RequireSignedArtifactResolveRequests = options.RequireSignedArtifactResolveRequests;
        LogSamlMessages = options.LogSamlMessages;
        SkipAuthnContextCheck = options.SkipAuthnContextCheck;
    }

    public SpOptions? ServiceProviderOptions { get; set; }

    public IdpOptionsLite? IdentityProviderOptions { get; set; }

    public string? IdentityProviderMetadataAddress { get; set; }

    public TimeSpan? IdentityProviderMetadataRefreshInterval { get; set; }

    public bool? IdentityProviderMetadataRequireHttps { get; set; }

    public bool? RequireValidMetadataSignature { get; set; }

    public TimeSpan? MessageTrustLength { get; set; }

    public int? TimeComparisonTolerance { get; set; }

    public bool? ForceAuthentication { get; set; }

    public string? ProtocolBinding { get; set; }

    public string? NameIdClaimType { get; set; }

    public string? IdPSessionIndexClaimType { get; set; }

    public PathString? SignedOutCallbackPath { get; set; }

    public PathString? IdPInitiatedSsoCompletionPath { get; set; }

    public bool? AllowIdpInitiatedSso { get; set; }

    public bool? SkipUnrecognizedRequests { get; set; }

    /// <summary>
    /// ToOptions reads this only when RequireSamlMessageDestination is null.
    /// </summary>
    [Obsolete("Please use RequireSamlMessageDestination")]
    public bool? RequireSamlResponseDestination { get; set; }

    public bool? RequireSamlMessageDestination { get; set; }

    public bool? RequireSignedLogoutRequests { get; set; }

    public bool? RequireSignedLogoutResponses { get; set; }

    public bool? RequireAuthenticatedUserForLogoutRequests { get; set; }

    public bool? RequireSignedArtifactResponses { get; set; }

    public bool? RequireSignedArtifactResolveRequests { get; set; }

    public string? SignOutScheme { get; set; }

    public ICollection<string>? AllowedIdPs { get; set; }

    public ICollection<string>? AllowedIdpInitiatedRelayStates { get; set; }

    public bool? ThrowOnLogoutErrors { get; set; }

    public NameIdPolicy? NameIdPolicy { get; set; }

    public SamlCspOptions? SamlCspOptions { get; set; }

    public string? ArtifactDeliveryBindingType { get; set; }

    public TimeSpan? ArtifactLifeTime { get; set; }

    public PathString? ArtifactResolutionService { get; set; }

    public SigningOptions? SigningOptions { get; set; }

    public bool? LogSamlMessages { get; set; }

    public bool? SkipAuthnContextCheck { get; set; }

    /// <summary>
    /// Without an argument a fresh options object is built; otherwise the given instance is changed
    /// in place and returned. The base class applies its values first, then this class applies its
    /// own. For each property a null value keeps the target's value. For example, if
    /// ForceAuthentication is null and the target holds true, the target stays true; if
    /// ForceAuthentication is false, the target becomes false.
    /// </summary>
    public Saml2pAuthenticationOptions ToOptions(Saml2pAuthenticationOptions? options = null)
    {
        options ??= new Saml2pAuthenticationOptions();
        base.ToOptions(options);

        if (IdentityProviderOptions != null)
        {
            // Runs only when IdP data was stored. It creates the target's IdpOptions if it is
            // missing, and each field then falls back to the target's current value when the
            // stored one is null.
            options.IdentityProviderOptions ??= new IdpOptions();
            options.IdentityProviderOptions.EntityId = IdentityProviderOptions?.EntityId ?? options.IdentityProviderOptions.EntityId;
            options.IdentityProviderOptions.SingleSignOnEndpoint = IdentityProviderOptions?.SingleSignOnEndpoint ?? options.IdentityProviderOptions.SingleSignOnEndpoint;
            options.IdentityProviderOptions.SingleLogoutEndpoint = IdentityProviderOptions?.SingleLogoutEndpoint ?? options.IdentityProviderOptions.SingleLogoutEndpoint;
            options.IdentityProviderOptions.ArtifactResolutionEndpoint = IdentityProviderOptions?.ArtifactResolutionEndpoint ?? options.IdentityProviderOptions.ArtifactResolutionEndpoint;

            // Backwards compatible support of without plural signingcertificates
            if (IdentityProviderOptions?.SigningCertificate != null || IdentityProviderOptions?.SigningCertificates != null)
            {
                // Starts from the stored collection, or from an empty list when only the single
                // certificate was stored. For example, with SigningCertificate A and no
                // collection, the result is [A]. With A and [A, B], the result stays [A, B]. With
                // C and [A, B], C is added to that same stored collection, giving [A, B, C].
                ICollection<System.Security.Cryptography.X509Certificates.X509Certificate2>? signingCerts = IdentityProviderOptions?.SigningCertificates ?? new List<System.Security.Cryptography.X509Certificates.X509Certificate2>();

                if (IdentityProviderOptions?.SigningCertificate != null)
                {
                    if (!signingCerts.Contains(IdentityProviderOptions?.SigningCertificate))
                    {
                        signingCerts.Add(IdentityProviderOptions?.SigningCertificate);
                    }
                }

                // Reached only when at least one certificate field is set; otherwise the target's
                // certificates are left as they were.
                options.IdentityProviderOptions.SigningCertificates = signingCerts;
            }
        }

        // Unlike the IdP block, this runs even when ServiceProviderOptions is null. The target
        // therefore always ends up with a non-null ServiceProviderOptions, and each field falls
        // back to its current value.
        options.ServiceProviderOptions ??= new SpOptions();
        options.ServiceProviderOptions.EntityId = ServiceProviderOptions?.EntityId ?? options.ServiceProviderOptions.EntityId;
        options.ServiceProviderOptions.MetadataPath = ServiceProviderOptions?.MetadataPath ?? options.ServiceProviderOptions.MetadataPath;
        options.ServiceProviderOptions.SignAuthenticationRequests = ServiceProviderOptions?.SignAuthenticationRequests ?? options.ServiceProviderOptions.SignAuthenticationRequests;
        options.ServiceProviderOptions.SigningCertificate = ServiceProviderOptions?.SigningCertificate ?? options.ServiceProviderOptions.SigningCertificate;
        options.ServiceProviderOptions.EncryptionCertificate = ServiceProviderOptions?.EncryptionCertificate ?? options.ServiceProviderOptions.EncryptionCertificate;
        options.ServiceProviderOptions.RequireEncryptedAssertions = ServiceProviderOptions?.RequireEncryptedAssertions ?? options.ServiceProviderOptions.RequireEncryptedAssertions;
        options.ServiceProviderOptions.ValidationCertificates = ServiceProviderOptions?.ValidationCertificates ?? options.ServiceProviderOptions.ValidationCertificates;
        options.ServiceProviderOptions.MetadataOptions = ServiceProviderOptions?.MetadataOptions ?? options.ServiceProviderOptions.MetadataOptions;
        options.ServiceProviderOptions.WantAssertionsSigned = ServiceProviderOptions?.WantAssertionsSigned ?? options.ServiceProviderOptions.WantAssertionsSigned;

        // Top-level settings follow the same rule: a non-null stored value overwrites the target,
        // and null keeps the target's value.
        options.IdentityProviderMetadataAddress = IdentityProviderMetadataAddress ?? options.IdentityProviderMetadataAddress;
        options.IdentityProviderMetadataRefreshInterval = IdentityProviderMetadataRefreshInterval ?? options.IdentityProviderMetadataRefreshInterval;
        options.IdentityProviderMetadataRequireHttps = IdentityProviderMetadataRequireHttps ?? options.IdentityProviderMetadataRequireHttps;
        options.RequireValidMetadataSignature = RequireValidMetadataSignature ?? options.RequireValidMetadataSignature;
        options.MessageTrustLength = MessageTrustLength ?? options.MessageTrustLength;
        options.TimeComparisonTolerance = TimeComparisonTolerance ?? options.TimeComparisonTolerance;
        options.ForceAuthentication = ForceAuthentication ?? options.ForceAuthentication;
        options.ProtocolBinding = ProtocolBinding ?? options.ProtocolBinding;
        options.SignedOutCallbackPath = SignedOutCallbackPath ?? options.SignedOutCallbackPath;
        options.NameIdClaimType = NameIdClaimType ?? options.NameIdClaimType;
        options.IdPSessionIndexClaimType = IdPSessionIndexClaimType ?? options.IdPSessionIndexClaimType;
        options.IdPInitiatedSsoCompletionPath = IdPInitiatedSsoCompletionPath ?? options.IdPInitiatedSsoCompletionPath;
        options.AllowIdpInitiatedSso = AllowIdpInitiatedSso ?? options.AllowIdpInitiatedSso;
        options.SkipUnrecognizedRequests = SkipUnrecognizedRequests ?? options.SkipUnrecognizedRequests;
        options.RequireSignedLogoutRequests = RequireSignedLogoutRequests ?? options.RequireSignedLogoutRequests;
        options.RequireSignedLogoutResponses = RequireSignedLogoutResponses ?? options.RequireSignedLogoutResponses;
        options.RequireAuthenticatedUserForLogoutRequests = RequireAuthenticatedUserForLogoutRequests ?? options.RequireAuthenticatedUserForLogoutRequests;
        options.SignOutScheme = SignOutScheme ?? options.SignOutScheme;
        // Collections are replaced as a whole, not merged. A stored empty list replaces the
        // target's list with that empty list, while null keeps the target's list.
        options.AllowedIdPs = AllowedIdPs ?? options.AllowedIdPs;
        options.AllowedIdpInitiatedRelayStates = AllowedIdpInitiatedRelayStates ?? options.AllowedIdpInitiatedRelayStates;
        options.ThrowOnLogoutErrors = ThrowOnLogoutErrors ?? options.ThrowOnLogoutErrors;
        options.NameIdPolicy = NameIdPolicy ?? options.NameIdPolicy;
        options.SamlCspOptions = SamlCspOptions ?? options.SamlCspOptions;
        options.SigningOptions = SigningOptions ?? options.SigningOptions;

        // backwards compat
        if (RequireSamlMessageDestination.HasValue)
        {
            // The newer setting wins whenever it has a value; the obsolete one is used only when
            // the newer one is null. For example, Message null and Response true give true, while
            // Message false and Response true give false. When both are null, the target's value
            // stays as it was.
            options.RequireSamlMessageDestination = RequireSamlMessageDestination.Value;
        }
        else if (RequireSamlResponseDestination.HasValue)
        {
            options.RequireSamlMessageDestination = RequireSamlResponseDestination.Value;
        }

        // Artifact and logging settings use the same null-keeps-target rule.
        options.ArtifactLifeTime = ArtifactLifeTime ?? options.ArtifactLifeTime;
        options.ArtifactDeliveryBindingType = ArtifactDeliveryBindingType ?? options.ArtifactDeliveryBindingType;
        options.ArtifactResolutionService = ArtifactResolutionService ?? options.ArtifactResolutionService;
        options.RequireSignedArtifactResponses = RequireSignedArtifactResponses ?? options.RequireSignedArtifactResponses;
        options.RequireSignedArtifactResolveRequests = RequireSignedArtifactResolveRequests ?? options.RequireSignedArtifactResolveRequests;
        options.LogSamlMessages = LogSamlMessages ?? options.LogSamlMessages;
        options.SkipAuthnContextCheck = SkipAuthnContextCheck ?? options.SkipAuthnContextCheck;
        // This is the same object that was passed in, or the new one when none was given, so a
        // caller that supplied its own instance already sees the changes.
        return options;
    }
}

/// <summary>
/// Entity class to store the required serializable SAML Endpoint properties for serialization purposes
/// Needed because of the limited knowledge of deserializer
/// </summary>
public class SamlEndpointLite
{
    /// <summary>
    /// Constructor
    /// </summary>
    public SamlEndpointLite() { }

    /// <summary>
    /// Constructor with initialization properties from a <see cref="SamlEndpoint"/> type instance
    /// </summary>
    /// <param name="endpoint">The <see cref="SamlEndpoint"/> instance to initialize the required properties from for serialization purposes</param>
    public SamlEndpointLite(SamlEndpoint endpoint)
    {
        // OriginalString keeps the text the Uri was built from rather than a normalised form, so
        // ToEndpoint later rebuilds the endpoint from that same text.
        Endpoint = endpoint.Endpoint.OriginalString;
        BindingType = endpoint.BindingType;
    }

    /// <summary>
    /// Gets or sets the URL for this endpoint.
    /// </summary>
    public string Endpoint { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="SamlBindingTypes"/>.
    /// </summary>
    public SamlBindingTypes BindingType { get; set; }

    /// <summary>
    /// Convert the <see cref="SamlEndpointLite"/> to a SamlEndpoint if needed
    /// </summary>
    public SamlEndpoint ToEndpoint()
    {
	    // Builds a new SamlEndpoint on every call from the stored string and binding type; nothing
	    // is cached.
	    return new SamlEndpoint(Endpoint, BindingType);
    }
}
