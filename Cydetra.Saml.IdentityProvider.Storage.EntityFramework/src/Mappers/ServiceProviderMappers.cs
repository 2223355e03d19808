using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Mappers
{
    /// <summary>
    /// Converts between the stored service provider and the model; null maps to null, and null
    /// collections become empty ones.
    /// </summary>
    public static class ServiceProviderMappers
    {
        /// <summary>
        /// Two mappings with the same OriginalClaimType make this throw (dictionary keys).
        /// </summary>
        public static Models.ServiceProvider ToModel(this Entities.ServiceProvider entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new Models.ServiceProvider
            {
                EntityId = entity.EntityId,
                SigningCertificates = entity.SigningCertificates?.Select(x => ToCertificate(x.Certificate)).Where(x => x != null).ToList()
                                      ?? new List<X509Certificate2>(),
                EncryptionCertificate = ToCertificate(entity.EncryptionCertificate),
                ClaimsMapping = entity.ClaimsMapping?.ToDictionary(x => x.OriginalClaimType, x => x.NewClaimType)
                                ?? new Dictionary<string, string>(),
                SingleLogoutServices = ToModel(entity.SingleLogoutServices),
                AssertionConsumerServices = ToModel(entity.AssertionConsumerServices),
                ArtifactResolutionServices = ToModel(entity.ArtifactResolutionServices),
                SignAssertions = entity.SignAssertions,
                EncryptAssertions = entity.EncryptAssertions,
                RequireSamlMessageDestination = entity.RequireSamlMessageDestination,
                AllowIdpInitiatedSso = entity.AllowIdpInitiatedSso,
                RequireAuthenticationRequestsSigned = entity.RequireAuthenticationRequestsSigned,
                NameIdentifierFormat = entity.NameIdentifierFormat,
                ArtifactDeliveryBindingType = entity.ArtifactDeliveryBindingType,
                RequireSignedArtifactResponses = entity.RequireSignedArtifactResponses,
                RequireSignedArtifactResolveRequests = entity.RequireSignedArtifactResolveRequests
            };
        }

        /// <summary>
        /// Gives a new, unsaved entity: no Ids, fresh child rows. Certificates keep only their
        /// public part.
        /// </summary>
        public static Entities.ServiceProvider ToEntity(this Models.ServiceProvider model)
        {
            if (model == null)
            {
                return null;
            }

            return new Entities.ServiceProvider
            {
                EntityId = model.EntityId,
                SigningCertificates = model.SigningCertificates?.Where(x => x != null)
                                          .Select(x => new SigningCertificate { Certificate = x.RawData }).ToList()
                                      ?? new List<SigningCertificate>(),
                EncryptionCertificate = model.EncryptionCertificate?.RawData,
                ClaimsMapping = model.ClaimsMapping?.Select(x => new SamlClaimMap { OriginalClaimType = x.Key, NewClaimType = x.Value }).ToList()
                                ?? new List<SamlClaimMap>(),
                SingleLogoutServices = ToEntities<SingleLogoutService>(model.SingleLogoutServices),
                AssertionConsumerServices = ToEntities<AssertionConsumerService>(model.AssertionConsumerServices),
                ArtifactResolutionServices = ToEntities<ArtifactResolutionService>(model.ArtifactResolutionServices),
                SignAssertions = model.SignAssertions,
                EncryptAssertions = model.EncryptAssertions,
                RequireSamlMessageDestination = model.RequireSamlMessageDestination,
                AllowIdpInitiatedSso = model.AllowIdpInitiatedSso,
                RequireAuthenticationRequestsSigned = model.RequireAuthenticationRequestsSigned,
                NameIdentifierFormat = model.NameIdentifierFormat,
                ArtifactDeliveryBindingType = model.ArtifactDeliveryBindingType,
                RequireSignedArtifactResponses = model.RequireSignedArtifactResponses,
                RequireSignedArtifactResolveRequests = model.RequireSignedArtifactResolveRequests
            };
        }

        private static List<Models.Service> ToModel(IEnumerable<Entities.Service> entities)
        {
            return entities?.Select(x => new Models.Service(x.Binding, x.Location, x.Index, x.IsDefault)).ToList()
                   ?? new List<Models.Service>();
        }

        private static List<T> ToEntities<T>(IEnumerable<Models.Service> models) where T : Entities.Service, new()
        {
            return models?.Select(x => new T { Binding = x.Binding, Location = x.Location, Index = x.Index, IsDefault = x.IsDefault }).ToList()
                   ?? new List<T>();
        }

        /// <summary>
        /// Null or empty bytes mean no certificate.
        /// </summary>
        private static X509Certificate2 ToCertificate(byte[] data)
        {
            return data == null || data.Length == 0 ? null : X509CertificateLoader.LoadCertificate(data);
        }
    }
}
