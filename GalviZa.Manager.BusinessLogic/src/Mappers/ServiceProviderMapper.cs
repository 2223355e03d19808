/*
 * Converts SAML service provider data between the domain interface, the API DTOs and update
 * requests. Map reads a provider into a DTO, turning null collections into empty ones and
 * certificates into descriptions only. The MapToServiceModel overloads build update requests from
 * either an update DTO plus a client id or from a provider itself. The last Map rebuilds a
 * provider from a DTO on top of new storage entities.
 */
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Dtos.SAML;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.Models.SAML;
using System.Security.Cryptography.X509Certificates;
using Store = Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Mappers
{
    public class ServiceProviderMapper : IServiceProviderMapper
    {
        /// <summary>
        /// Null service and certificate collections become empty lists. A null encryption
        /// certificate stays null.
        /// </summary>
        public SamlServiceProviderDTO Map(ISamlServiceProvider input)
        {
            return new SamlServiceProviderDTO
            {
                SignAssertions = input.SignAssertions,
                EncryptAssertions = input.EncryptAssertions ,
                RequireSamlMessageDestination = input.RequireSamlMessageDestination,
                AllowIdpInitiatedSso = input.AllowIdpInitiatedSso,
                SigningCertificates = MapCertificates(input.SigningCertificates),
                EncryptionCertificate = MapCertificate(input.EncryptionCertificate),
                SingleLogoutServices = MapServicesNew(input.SingleLogoutServices),
                AssertionConsumerServices = MapServices(input.AssertionConsumerServices),
                ArtifactResolutionServices = MapServices (input.ArtifactResolutionServices),
                ClaimMappings = MapClaimMappings(input),
                RequireAuthenticationRequestsSigned = input.RequireAuthenticationRequestsSigned,
                NameIdentifierFormat = input.NameIdentifierFormat,
                ArtifactDeliveryBindingType = input.ArtifactDeliveryBindingType,
                RequireSignedArtifactResponses = input.RequireSignedArtifactResponses,
                RequireSignedArtifactResolveRequests = input.RequireSignedArtifactResolveRequests
            };
        }

        /// <summary>
        /// The client id becomes ExtendedClientDbId. ClaimMappings is passed by reference, and each
        /// service list goes through Map, which needs a non-null list.
        /// </summary>
        public ServiceProviderUpdateRequest MapToServiceModel(string clientDbId, UpdateSamlServiceProviderDTO serviceProviderDto)
        {
            return new ServiceProviderUpdateRequest
            {
                ExtendedClientDbId = clientDbId,
                SignAssertions = serviceProviderDto.SignAssertions,
                EncryptAssertions = serviceProviderDto.EncryptAssertions,
                RequireSamlMessageDestination = serviceProviderDto.RequireSamlMessageDestination,
                AllowIdpInitiatedSso = serviceProviderDto.AllowIdpInitiatedSso,
                SingleLogoutServices = Map(serviceProviderDto.SingleLogoutServices),
                AssertionConsumerServices = Map(serviceProviderDto.AssertionConsumerServices),
                ArtifactResolutionServices = Map(serviceProviderDto.ArtifactResolutionServices),
                ClaimMappings = serviceProviderDto.ClaimMappings,
                RequireAuthenticationRequestsSigned = serviceProviderDto.RequireAuthenticationRequestsSigned,
                NameIdentifierFormat = serviceProviderDto.NameIdentifierFormat,
                ArtifactDeliveryBindingType = serviceProviderDto.ArtifactDeliveryBindingType,
                RequireSignedArtifactResponses = serviceProviderDto.RequireSignedArtifactResponses,
                RequireSignedArtifactResolveRequests = serviceProviderDto.RequireSignedArtifactResolveRequests
            };
        }

        /// <summary>
        /// The provider's Identifier becomes ExtendedClientDbId. The collections are copied with
        /// ToList and ToDictionary without null checks, so each one must be non-null here.
        /// </summary>
        public ServiceProviderUpdateRequest MapToServiceModel(ISamlServiceProvider serviceProviderDto)
        {
            return new ServiceProviderUpdateRequest
            {
                ExtendedClientDbId = serviceProviderDto.Identifier,
                SignAssertions = serviceProviderDto.SignAssertions,
                EncryptAssertions = serviceProviderDto.EncryptAssertions,
                RequireSamlMessageDestination = serviceProviderDto.RequireSamlMessageDestination,
                AllowIdpInitiatedSso = serviceProviderDto.AllowIdpInitiatedSso,
                SingleLogoutServices = serviceProviderDto.SingleLogoutServices.ToList(),
                AssertionConsumerServices = serviceProviderDto.AssertionConsumerServices.ToList(),
                ArtifactResolutionServices = serviceProviderDto.ArtifactResolutionServices.ToList(),
                ClaimMappings = serviceProviderDto.ClaimsMapping.ToDictionary(a=>a.Key, a=>a.Value),
                RequireAuthenticationRequestsSigned = serviceProviderDto.RequireAuthenticationRequestsSigned,
                NameIdentifierFormat = serviceProviderDto.NameIdentifierFormat,
                ArtifactDeliveryBindingType = serviceProviderDto.ArtifactDeliveryBindingType,
                RequireSignedArtifactResponses = serviceProviderDto.RequireSignedArtifactResponses,
                RequireSignedArtifactResolveRequests = serviceProviderDto.RequireSignedArtifactResolveRequests
            };
        }

        /// <summary>
        /// A null mapping gives an empty collection. ToDictionary throws ArgumentException if two
        /// entries share a Key.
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
        /// Binding, location, default flag and index are copied one-to-one, keeping the input
        /// order.
        /// </summary>
        private static  List<SamlServiceDTO> MapServices(IEnumerable<ISamlService> services)
        {
            if (services == null)
            {
                return new List<SamlServiceDTO>();
            }
            return services.Select(s => new SamlServiceDTO
            {
                Binding = s.Binding,
                Location = s.Location, 
                IsDefault = s.IsDefault, 
                Index = s.Index,
            }).ToList();
        }

        /// <summary>
        /// This is the same projection as MapServices and is used for single logout services.
        /// </summary>
        private static  List<SamlServiceDTO> MapServicesNew(IEnumerable<ISamlService> services)
        {
            if (services == null)
            { 
                return new List<SamlServiceDTO>();
            }

            return services.Select(s => new SamlServiceDTO
            {
                Binding = s.Binding,
                Location = s.Location, 
                IsDefault = s.IsDefault, 
                Index = s.Index,
            }).ToList();
        }

        /// <summary>
        /// A null input gives an empty list; any null certificate inside it becomes a null entry
        /// through MapCertificate.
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
        /// Only subject, thumbprint and the validity window are copied; no key or raw certificate
        /// data reaches the DTO.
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
                ValidFrom=cert.NotBefore,
                Expiration = cert.NotAfter,
            };
        }

        /// <summary>
        /// There is no null guard, so a null list throws ArgumentNullException from Select. The
        /// result is typed as a list of the interface.
        /// </summary>
        public List<ISamlService> Map(List<SamlServiceDTO> input)
        {
            return input.Select(dto => new SamlService(dto.Binding, dto.Location, dto.Index, dto.IsDefault)).ToList<ISamlService>();
        }

        public CertificateDescriptionDTO Map(X509Certificate2 input)
        {
            return MapCertificate(input);
        }

        /// <summary>
        /// The DTO only describes certificates, so the result has none; its name and identifier are
        /// unset.
        /// </summary>
        public ISamlServiceProvider Map(SamlServiceProviderDTO input)
        {
            // A local helper that builds any storage service type with a parameterless
            // constructor. A null list yields an empty one.
            static List<T> Services<T>(List<SamlServiceDTO> services) where T : Store.Service, new() =>
                (services ?? new List<SamlServiceDTO>()).Select(s => new T { Binding = s.Binding, Location = s.Location, Index = s.Index, IsDefault = s.IsDefault }).ToList();

            // Each claim mapping pair becomes a SamlClaimMap from original type to new type. For
            // example, the pair email to mail yields OriginalClaimType email and NewClaimType
            // mail.
            return new SamlServiceProvider(new Entities.Services.ServiceProviderWithName(new Store.ServiceProvider
            {
                SigningCertificates = new List<Store.SigningCertificate>(),
                SingleLogoutServices = Services<Store.SingleLogoutService>(input.SingleLogoutServices),
                AssertionConsumerServices = Services<Store.AssertionConsumerService>(input.AssertionConsumerServices),
                ArtifactResolutionServices = Services<Store.ArtifactResolutionService>(input.ArtifactResolutionServices),
                ClaimsMapping = (input.ClaimMappings ?? new ClaimMappingsCollection()).Select(m => new Store.SamlClaimMap { OriginalClaimType = m.Key, NewClaimType = m.Value }).ToList(),
                SignAssertions = input.SignAssertions,
                EncryptAssertions = input.EncryptAssertions,
                RequireSamlMessageDestination = input.RequireSamlMessageDestination,
                AllowIdpInitiatedSso = input.AllowIdpInitiatedSso,
                RequireAuthenticationRequestsSigned = input.RequireAuthenticationRequestsSigned,
                NameIdentifierFormat = input.NameIdentifierFormat,
                ArtifactDeliveryBindingType = input.ArtifactDeliveryBindingType,
                RequireSignedArtifactResponses = input.RequireSignedArtifactResponses,
                RequireSignedArtifactResolveRequests = input.RequireSignedArtifactResolveRequests
            }, null, null));
        }
    }
}
