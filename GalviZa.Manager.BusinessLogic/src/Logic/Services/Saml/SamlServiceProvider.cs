/*
 * Read-only adapter that exposes a stored service provider entity, with its name, through
 * ISamlServiceProvider. For authorization it presents itself as a "client" resource identified by
 * its Identifier. Most properties read straight through to the entity on each access. Certificates
 * are decoded from their stored bytes and cached, while endpoint lists are rebuilt and sorted by
 * index on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml
{
    public class SamlServiceProvider : ISamlServiceProvider, IAuthorizationResource
    {
        private readonly ServiceProviderWithName serviceProviderEntity;
        private X509Certificate2 encryptionCertificate;
        /// <summary>
        /// Lazy defers decoding the signing certificates until SigningCertificates is first read,
        /// then reuses the same list.
        /// </summary>
        private Lazy<List<X509Certificate2>> signingCertificates;

        public SamlServiceProvider(ServiceProviderWithName serviceProviderEntity)
        {
            this.serviceProviderEntity = serviceProviderEntity ?? throw new ArgumentNullException(nameof(serviceProviderEntity));
            signingCertificates = new Lazy<List<X509Certificate2>>(MapCertificates);
        }

        private List<X509Certificate2> MapCertificates()
        {
            // When the entity has no signing certificate collection, the null-conditional makes
            // the result null rather than empty, and so SigningCertificates returns null too.
            return serviceProviderEntity.ServiceProvider.SigningCertificates?
                      .Select(c => X509CertificateLoader.LoadCertificate(c.Certificate))
                      .ToList();
        }

        public string Name => serviceProviderEntity.Name;

        public string Identifier => serviceProviderEntity.Identifier;
        public IReadOnlyList<X509Certificate2> SigningCertificates => signingCertificates.Value;

        public X509Certificate2 EncryptionCertificate
        {
            get
            {
                // A null stored encryption certificate always yields null. Otherwise the
                // certificate is loaded once and cached, so later changes to the entity's bytes
                // are not seen while the cache is set.
                return serviceProviderEntity.ServiceProvider.EncryptionCertificate == null
                    ? null
                    : encryptionCertificate ?? (encryptionCertificate = X509CertificateLoader.LoadCertificate(serviceProviderEntity.ServiceProvider.EncryptionCertificate));
            }
        }

        /// <summary>
        /// Each read sorts the stored endpoints by Index and maps them to new SamlService objects;
        /// stored indexes 2, 0, 1 come out as 0, 1, 2.
        /// </summary>
        public IReadOnlyList<ISamlService> SingleLogoutServices =>
            serviceProviderEntity.ServiceProvider.SingleLogoutServices
                .OrderBy(s => s.Index)
                .Select(s => new SamlService(s))
                .ToList();

        public IReadOnlyList<ISamlService> AssertionConsumerServices =>
            serviceProviderEntity.ServiceProvider.AssertionConsumerServices
                .OrderBy(s => s.Index)
                .Select(s => new SamlService(s))
                .ToList();

        public IReadOnlyList<ISamlService> ArtifactResolutionServices =>
            serviceProviderEntity.ServiceProvider.ArtifactResolutionServices
                .OrderBy(s => s.Index)
                .Select(s => new SamlService(s))
                .ToList();
        /// <summary>
        /// A new dictionary is built on every read, and ToDictionary throws if two mappings share
        /// an OriginalClaimType.
        /// </summary>
        public IReadOnlyDictionary<string, string> ClaimsMapping => serviceProviderEntity.ServiceProvider.ClaimsMapping.ToDictionary(cm => cm.OriginalClaimType, cm => cm.NewClaimType);

        public bool SignAssertions => serviceProviderEntity.ServiceProvider.SignAssertions;
        public bool EncryptAssertions => serviceProviderEntity.ServiceProvider.EncryptAssertions;
        public bool RequireSamlMessageDestination => serviceProviderEntity.ServiceProvider.RequireSamlMessageDestination;

        public bool? RequireAuthenticationRequestsSigned => serviceProviderEntity.ServiceProvider.RequireAuthenticationRequestsSigned;

        public string NameIdentifierFormat => serviceProviderEntity.ServiceProvider.NameIdentifierFormat;

        public string ArtifactDeliveryBindingType => serviceProviderEntity.ServiceProvider.ArtifactDeliveryBindingType;

        public bool? RequireSignedArtifactResponses => serviceProviderEntity.ServiceProvider.RequireSignedArtifactResponses;

        public bool? RequireSignedArtifactResolveRequests => serviceProviderEntity.ServiceProvider.RequireSignedArtifactResolveRequests;

        public bool AllowIdpInitiatedSso => serviceProviderEntity.ServiceProvider.AllowIdpInitiatedSso;

        public string ResourceType => "client";
        public string ResourceIdentifier => Identifier;
    }
}
