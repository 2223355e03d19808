/*
 * Read-only view of a SAML service provider, extending IAuthorizationResource: certificates,
 * endpoint lists, claim mappings, signing and encryption switches, and name and identifier.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml
{
    public interface ISamlServiceProvider : IAuthorizationResource
    {
        /// <summary>
        /// Several signing certificates are allowed, but only one encryption certificate.
        /// </summary>
        IReadOnlyList<X509Certificate2> SigningCertificates { get; }
        X509Certificate2 EncryptionCertificate { get; }
        IReadOnlyList<ISamlService> SingleLogoutServices { get; }
        IReadOnlyList<ISamlService> AssertionConsumerServices { get; }
        IReadOnlyList<ISamlService> ArtifactResolutionServices { get; }
        IReadOnlyDictionary<string, string> ClaimsMapping { get; }
        bool SignAssertions { get; }
        bool EncryptAssertions { get; }
        bool RequireSamlMessageDestination { get; }
        bool AllowIdpInitiatedSso { get; }
        /// <summary>
        /// These nullable flags have a third, unset state besides true and false.
        /// </summary>
        bool? RequireAuthenticationRequestsSigned { get; }
        string NameIdentifierFormat { get; }
        string ArtifactDeliveryBindingType { get; }
        bool? RequireSignedArtifactResponses { get; }
        bool? RequireSignedArtifactResolveRequests { get; }

        /// <summary>
        /// Name and Identifier are the only members marked IgnorePropertyComparison.
        /// </summary>
        [IgnorePropertyComparison]
        string Name { get; }

        [IgnorePropertyComparison]
        string Identifier { get; }
    }
}
