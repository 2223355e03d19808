/*
 * Mirrors the SAML 2.0 authentication options as a flat object whose members are mostly nullable,
 * so a subset of settings can be carried around and later merged onto real options. The copying
 * constructor reads an existing options object, turns its identity-provider part into an
 * IdpOptionsLite and takes the other members directly. ToOptions goes the other way, writing into
 * a given or new options object after the base class has merged its own members. In that merge a
 * null member means the target keeps its value, so only members that are set override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Duende.IdentityServer.Stores.Serialization;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers;
using Microsoft.AspNetCore.Http;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders.Serializers.Entities;
using Cydetra.Saml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;

namespace GalviZa.Manager.BusinessLogic.Models.Duende;

public class Saml2pAuthenticationOptionsLite: RemoteAuthenticationOptionsLite
{
    /// <summary>
    /// Leaves every member null, so ToOptions on such an instance keeps the target's values, apart
    /// from creating an empty SpOptions when the target lacks one.
    /// </summary>
    public Saml2pAuthenticationOptionsLite()
    {
    }
    
    /// <summary>
    /// Takes a snapshot of existing options, and the base constructor copies the shared
    /// remote-authentication members first.
    /// </summary>
    public Saml2pAuthenticationOptionsLite(Saml2pAuthenticationOptions options) : base(options)
    {
        // The SpOptions reference itself is kept, not copied, so later changes to it show on both
        // objects.
        ServiceProviderOptions = options.ServiceProviderOptions;

        // Without IdP options the lite IdentityProviderOptions stays null, and ToOptions then
        // skips its whole IdP block.
        if (options.IdentityProviderOptions != null)
        {
            // SigningCertificate is the first entry of the list, and the list reference is shared.
            // Because that certificate is already in the list, ToOptions won't add it a second
            // time.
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
        // The remaining members are taken over as they stand, and ToOptions later writes each one
        // onto the target wherever the copied value is non-null.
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
        // The obsolete response-destination flag is filled from the message-destination setting,
        // so both carry the same value.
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
    
    /// <summary>
    /// This is the full SpOptions type, not a lite copy. ToOptions merges its fields one at a time
    /// rather than assigning the object.
    /// </summary>
    public SpOptions ServiceProviderOptions { get; set; }
    public IdpOptionsLite IdentityProviderOptions { get; set; }
    public string IdentityProviderMetadataAddress { get; set; }
    /// <summary>
    /// Nullable value members follow one rule in ToOptions: null keeps the target's value, and
    /// anything else replaces it.
    /// </summary>
    public TimeSpan? IdentityProviderMetadataRefreshInterval { get; set; }
    public bool? IdentityProviderMetadataRequireHttps { get; set; }
    public bool? RequireValidMetadataSignature { get; set; }
    public TimeSpan? MessageTrustLength { get; set; }
    public int? TimeComparisonTolerance { get; set; }
    public bool? ForceAuthentication { get; set; }
    public string ProtocolBinding { get; set; }
    public string NameIdClaimType { get; set; }
    public string IdPSessionIndexClaimType { get; set; }
    public PathString? SignedOutCallbackPath { get; set; }
    /// <summary>
    /// The completion path after receiving the reply from an IdP.
    /// Used for SAML 2 IdP initiated single sign-on
    /// </summary>
    public PathString? IdPInitiatedSsoCompletionPath { get; set; }
    public bool? AllowIdpInitiatedSso { get; set; }
    public bool? SkipUnrecognizedRequests { get; set; }
    
    /// <summary>
    /// ToOptions reads this flag only when RequireSamlMessageDestination is null.
    /// </summary>
    [Obsolete("Please use RequireSamlMessageDestination")]
    public bool? RequireSamlResponseDestination { get; set; }
    public bool? RequireSamlMessageDestination { get; set; }
    public bool? RequireSignedLogoutRequests { get; set; }
    public bool? RequireSignedLogoutResponses { get; set; }
    public bool? RequireAuthenticatedUserForLogoutRequests { get; set; }
    public bool? RequireSignedArtifactResponses { get; set; }
    public bool? RequireSignedArtifactResolveRequests { get; set; }
    public string SignOutScheme { get; set; }
    /// <summary>
    /// ToOptions replaces collections as a whole and never merges them item by item.
    /// </summary>
    public ICollection<string> AllowedIdPs { get; set; }
    public ICollection<string> AllowedIdpInitiatedRelayStates { get; set; }
    public bool? ThrowOnLogoutErrors { get; set; }
    public NameIdPolicy NameIdPolicy { get; set; }
    public SamlCspOptions SamlCspOptions { get; set; }
    public string ArtifactDeliveryBindingType { get; set; }
    public TimeSpan? ArtifactLifeTime { get; set; }
    public PathString? ArtifactResolutionService { get; set; }
    public SigningOptions SigningOptions { get; set; }
    public bool? LogSamlMessages { get; set; }
    public bool? SkipAuthnContextCheck { get; set; }

    /// <summary>
    /// Merges this object onto the given options, or onto new default options when none are passed,
    /// and returns that same instance. The caller's object is changed in place.
    /// </summary>
    public Saml2pAuthenticationOptions ToOptions(Saml2pAuthenticationOptions options = null)
    {
        if (options == null)
        {
            options = new Saml2pAuthenticationOptions();
        }
        
        // The base members are merged first. The SAML members below are then written onto the same
        // object.
        base.ToOptions(options);

        // With no lite IdP options, the target's IdP settings, including its certificates, are
        // left untouched.
        if (IdentityProviderOptions != null)
        {
            // The target may have no IdP options yet, so one is created before its members are
            // set.
            if (options.IdentityProviderOptions == null)
            {
                options.IdentityProviderOptions = new IdpOptions();
            }
            // The entity id and each endpoint keep the target's value when the lite value is null.
            options.IdentityProviderOptions.EntityId =
                IdentityProviderOptions?.EntityId ??
                options.IdentityProviderOptions.EntityId;
            options.IdentityProviderOptions.SingleSignOnEndpoint =
                IdentityProviderOptions?.SingleSignOnEndpoint ??
                options.IdentityProviderOptions.SingleSignOnEndpoint;
            options.IdentityProviderOptions.SingleLogoutEndpoint =
                IdentityProviderOptions?.SingleLogoutEndpoint ??
                options.IdentityProviderOptions.SingleLogoutEndpoint;
            options.IdentityProviderOptions.ArtifactResolutionEndpoint =
                IdentityProviderOptions?.ArtifactResolutionEndpoint ??
                options.IdentityProviderOptions.ArtifactResolutionEndpoint;

            // Certificates are touched only when at least one of the two certificate members is
            // set.
            if (IdentityProviderOptions?.SigningCertificate != null ||
                IdentityProviderOptions?.SigningCertificates != null)
            {
                // certs is the lite list itself when that list exists, so the Add below also grows
                // this object's list. For example, list [A] with single B gives [A, B], list [A]
                // with single A stays [A], and no list with single C gives [C].
                var certs = IdentityProviderOptions?.SigningCertificates ??
                            new List<System.Security.Cryptography.X509Certificates.X509Certificate2>();
                if (IdentityProviderOptions?.SigningCertificate != null)
                {
                    if (!certs.Contains(IdentityProviderOptions?.SigningCertificate))
                    {
                        certs.Add(IdentityProviderOptions?.SigningCertificate);
                    }
                }

                // The target's certificate list is replaced, not merged, so any certificates it
                // held before are dropped unless they are also in certs.
                options.IdentityProviderOptions.SigningCertificates = certs;
            }
        }
        
        // Unlike the IdP block, this runs even when the lite ServiceProviderOptions is null, so
        // the target always ends up with SpOptions.
        if (options.ServiceProviderOptions == null)
        {
            options.ServiceProviderOptions = new SpOptions();
        }
        // Each SP field falls back to the target's value when the lite SpOptions or that field is
        // null. The null-conditional access makes the whole left side null when
        // ServiceProviderOptions is missing.
        options.ServiceProviderOptions.EntityId =
            ServiceProviderOptions?.EntityId ??
            options.ServiceProviderOptions.EntityId;
        options.ServiceProviderOptions.MetadataPath =
            ServiceProviderOptions?.MetadataPath ??
            options.ServiceProviderOptions.MetadataPath;
        options.ServiceProviderOptions.SignAuthenticationRequests =
            ServiceProviderOptions?.SignAuthenticationRequests ??
            options.ServiceProviderOptions.SignAuthenticationRequests;
        options.ServiceProviderOptions.SigningCertificate =
            ServiceProviderOptions?.SigningCertificate ??
            options.ServiceProviderOptions.SigningCertificate;
        options.ServiceProviderOptions.EncryptionCertificate =
            ServiceProviderOptions?.EncryptionCertificate ??
            options.ServiceProviderOptions.EncryptionCertificate;
        options.ServiceProviderOptions.RequireEncryptedAssertions =
            ServiceProviderOptions?.RequireEncryptedAssertions ??
            options.ServiceProviderOptions.RequireEncryptedAssertions;
        // Validation certificates and metadata options are taken as whole objects from whichever
        // side supplies them.
        options.ServiceProviderOptions.ValidationCertificates =
            ServiceProviderOptions?.ValidationCertificates ??
            options.ServiceProviderOptions.ValidationCertificates;
        options.ServiceProviderOptions.MetadataOptions =
            ServiceProviderOptions?.MetadataOptions ??
            options.ServiceProviderOptions.MetadataOptions;
        options.ServiceProviderOptions.WantAssertionsSigned =
            ServiceProviderOptions?.WantAssertionsSigned ??
            options.ServiceProviderOptions.WantAssertionsSigned;
        // Top-level members follow the same rule: the lite value wins unless it is null.
        options.IdentityProviderMetadataAddress = IdentityProviderMetadataAddress ??
                                                  options.IdentityProviderMetadataAddress;
        options.IdentityProviderMetadataRefreshInterval = IdentityProviderMetadataRefreshInterval ??
                                                          options.IdentityProviderMetadataRefreshInterval;
        options.IdentityProviderMetadataRequireHttps = IdentityProviderMetadataRequireHttps ??
                                                       options.IdentityProviderMetadataRequireHttps;
        options.RequireValidMetadataSignature = RequireValidMetadataSignature ??
                                                options.RequireValidMetadataSignature;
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
        options.RequireAuthenticatedUserForLogoutRequests =
            RequireAuthenticatedUserForLogoutRequests ?? options.RequireAuthenticatedUserForLogoutRequests;
        options.SignOutScheme = SignOutScheme ?? options.SignOutScheme;
        options.AllowedIdPs = AllowedIdPs ?? options.AllowedIdPs;
        options.AllowedIdpInitiatedRelayStates =
            AllowedIdpInitiatedRelayStates ?? options.AllowedIdpInitiatedRelayStates;
        options.ThrowOnLogoutErrors = ThrowOnLogoutErrors ?? options.ThrowOnLogoutErrors;
        options.NameIdPolicy = NameIdPolicy ?? options.NameIdPolicy;
        options.SamlCspOptions = SamlCspOptions ?? options.SamlCspOptions;
        options.SigningOptions = SigningOptions ?? options.SigningOptions;
        // The newer flag takes precedence over the obsolete one. With
        // RequireSamlMessageDestination false and RequireSamlResponseDestination true, the target
        // gets false. With the first null, it gets true. With both null, the target keeps its
        // value.
        if (RequireSamlMessageDestination != null)
        {
            // The cast unwraps the nullable value after the null check.
            options.RequireSamlMessageDestination = (bool) RequireSamlMessageDestination;
        }
        else if (RequireSamlResponseDestination != null)
        {
            options.RequireSamlMessageDestination = (bool) RequireSamlResponseDestination;
        }
        // The artifact settings and logging flags at the end follow the same rule, where null
        // keeps the target's value.
        options.ArtifactLifeTime = ArtifactLifeTime ?? options.ArtifactLifeTime;
        options.ArtifactDeliveryBindingType = ArtifactDeliveryBindingType ?? options.ArtifactDeliveryBindingType;
        options.ArtifactResolutionService = ArtifactResolutionService ?? options.ArtifactResolutionService;
        options.RequireSignedArtifactResponses = RequireSignedArtifactResponses ?? options.RequireSignedArtifactResponses;
        options.RequireSignedArtifactResolveRequests = RequireSignedArtifactResolveRequests ?? options.RequireSignedArtifactResolveRequests;
        options.LogSamlMessages = LogSamlMessages ?? options.LogSamlMessages;
        options.SkipAuthnContextCheck = SkipAuthnContextCheck ?? options.SkipAuthnContextCheck;

        return options;
    }
}
