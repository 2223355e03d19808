/*
 * Converts SAML service provider settings between the business-logic form and the API DTOs, in
 * both directions. The read direction maps an ISamlServiceProvider to SamlServiceProviderDTO. It
 * copies flags and formats directly and uses private helpers that turn null collections into empty
 * ones and reduce certificates to subject, thumbprint and validity dates. The write direction
 * builds a ServiceProviderUpdateRequest from a client id and an update DTO, turning service DTOs
 * back into SamlService objects. The update request built here carries no certificate data.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using GalviZa.Manager.Models.SAML;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.Mappers
{
    public class ServiceProviderMapper : IServiceProviderMapper
    {
        public SamlServiceProviderDTO Map(ISamlServiceProvider input)
        {
            var model = new SamlServiceProviderDTO
            {
                SignAssertions = input.SignAssertions,
                EncryptAssertions = input.EncryptAssertions,
                RequireSamlMessageDestination = input.RequireSamlMessageDestination,
                AllowIdpInitiatedSso = input.AllowIdpInitiatedSso,
                SigningCertificates = MapCertificates(input.SigningCertificates),
                EncryptionCertificate = MapCertificate(input.EncryptionCertificate),
                SingleLogoutServices = MapServices(input.SingleLogoutServices),
                AssertionConsumerServices = MapServices(input.AssertionConsumerServices),
                ArtifactResolutionServices = MapServices(input.ArtifactResolutionServices),
                ClaimMappings = MapClaimMappings(input),

                RequireAuthenticationRequestsSigned = input.RequireAuthenticationRequestsSigned,

                NameIdentifierFormat = input.NameIdentifierFormat,

                ArtifactDeliveryBindingType = input.ArtifactDeliveryBindingType,
                RequireSignedArtifactResponses = input.RequireSignedArtifactResponses,
                RequireSignedArtifactResolveRequests = input.RequireSignedArtifactResolveRequests
            };


            return model;
        }

        /// <summary>
        /// Unlike the read direction, this path does no null handling. The service lists go through
        /// the public Map, which calls Select directly, and ClaimMappings is cast straight to a
        /// dictionary.
        /// </summary>
        public ServiceProviderUpdateRequest Map(string clientId, UpdateSamlServiceProviderDTO serviceProviderDto)
        {
            return new ServiceProviderUpdateRequest
            {
                ClientId = clientId,
                SignAssertions = serviceProviderDto.SignAssertions,
                EncryptAssertions = serviceProviderDto.EncryptAssertions,
                RequireSamlMessageDestination = serviceProviderDto.RequireSamlMessageDestination,
                AllowIdpInitiatedSso = serviceProviderDto.AllowIdpInitiatedSso,

                SingleLogoutServices = Map(serviceProviderDto.SingleLogoutServices),
                AssertionConsumerServices = Map(serviceProviderDto.AssertionConsumerServices),
                ArtifactResolutionServices = Map(serviceProviderDto.ArtifactResolutionServices),

                ClaimMappings = (Dictionary<string, string>)serviceProviderDto.ClaimMappings,

                RequireAuthenticationRequestsSigned = serviceProviderDto.RequireAuthenticationRequestsSigned,

                NameIdentifierFormat = serviceProviderDto.NameIdentifierFormat,

                ArtifactDeliveryBindingType = serviceProviderDto.ArtifactDeliveryBindingType,
                RequireSignedArtifactResponses = serviceProviderDto.RequireSignedArtifactResponses,
                RequireSignedArtifactResolveRequests = serviceProviderDto.RequireSignedArtifactResolveRequests
            };
        }

        /// <summary>
        /// The source property is ClaimsMapping while the DTO's is ClaimMappings. The entries are
        /// copied into a new dictionary, so the DTO does not share the provider's collection.
        /// </summary>
        private static ClaimMappingsCollection MapClaimMappings(ISamlServiceProvider input)
        {
            if (input.ClaimsMapping == null)
            {
                return new ClaimMappingsCollection();
            }
            return new ClaimMappingsCollection(input.ClaimsMapping.ToDictionary(cm => cm.Key, cm => cm.Value));
        }

        /// <summary>
        /// A null sequence gives an empty list, so the DTO always has a list. Each service's
        /// binding, location, default flag and index are copied unchanged.
        /// </summary>
        private static List<SamlServiceDTO> MapServices(IEnumerable<ISamlService> services)
        {
            if (services == null)
            {
                return new List<SamlServiceDTO>();
            }
            return services.Select(s =>
                new SamlServiceDTO
                {
                    Binding = s.Binding,
                    Location = s.Location,
                    IsDefault = s.IsDefault,
                    Index = s.Index
                }).ToList();
        }

        /// <summary>
        /// A null entry inside the sequence becomes a null element in the result, because
        /// MapCertificate returns null for it.
        /// </summary>
        private static List<CertificateDescriptionDTO> MapCertificates(IEnumerable<X509Certificate2> inputSigningCertificates)
        {
            if (inputSigningCertificates == null)
            {
                return new List<CertificateDescriptionDTO>();
            }
            return inputSigningCertificates.Select(MapCertificate).ToList();
        }

        /// <summary>
        /// Thumbprint is the hex SHA-1 hash that X509Certificate2 reports, and NotBefore and
        /// NotAfter are the validity bounds in local time.
        /// </summary>
        private static CertificateDescriptionDTO MapCertificate(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return null;
            }
            return new CertificateDescriptionDTO
            {
                Subject = cert.Subject,
                Thumbprint = cert.Thumbprint,
                ValidFrom = cert.NotBefore,
                Expiration = cert.NotAfter
            };
        }

        /// <summary>
        /// A null list throws, and so does a null element, because dto.Binding is read from it. The
        /// cast to ISamlService lets the result be typed as List&lt;ISamlService&gt;.
        /// </summary>
        public List<ISamlService> Map(List<SamlServiceDTO> input)
        {
            return input.Select(dto => (ISamlService)new SamlService(dto.Binding, dto.Location, dto.Index, dto.IsDefault)).ToList();
        }

        /// <summary>
        /// The public entry point for a single certificate: a null certificate gives a null result.
        /// </summary>
        public CertificateDescriptionDTO Map(X509Certificate2 input)
        {
            return MapCertificate(input);
        }
    }
}
