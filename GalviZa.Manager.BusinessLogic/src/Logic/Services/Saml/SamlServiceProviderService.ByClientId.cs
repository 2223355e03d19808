using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Exceptions;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.Models.SAML;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml;

/// <summary>
/// Each public method opens its own unit of work, loads the provider by client id, mutates the
/// tracked entity and commits once, so a throw before Commit persists nothing.
/// </summary>
public class SamlServiceProviderService : IConfigureSamlServiceProvider
    {
        private readonly IUnitOfWorkFactory uowFactory;
        private readonly Func<ServiceProviderWithName, ISamlServiceProvider> mapEntity;

        public SamlServiceProviderService(IUnitOfWorkFactory uowFactory)
            : this(uowFactory, e => new SamlServiceProvider(e))
        {
            
        }

        /// <summary>
        /// mapEntity converts stored entities into the returned view model; it is applied to both
        /// the before and after snapshots in updates.
        /// </summary>
        public SamlServiceProviderService(IUnitOfWorkFactory uowFactory, Func<ServiceProviderWithName, ISamlServiceProvider> mapEntity)
        {
            this.uowFactory = uowFactory;
            this.mapEntity = mapEntity;
        }

        /// <summary>
        /// Returns null for an unknown client, unlike the mutating methods, which throw
        /// NoSuchSamlServiceProviderException.
        /// </summary>
        public async Task<ISamlServiceProvider?> FindServiceProviderByClientId(string clientId)
        {
            using (var uow = uowFactory.Create())
            {
                var serviceProviderEntity = await uow.ServiceProviderRepository.GetByClientIdWithExtendedClient(clientId);
                if (serviceProviderEntity == null)
                    return null;

                return mapEntity(serviceProviderEntity);
            }
        }

        public async Task<SamlServiceProviderUpdateResult> UpdateServiceProviderForClient(ServiceProviderUpdateRequest samlProviderUpdateRequest)
        {
            using (var uow = uowFactory.Create())
            {
                var serviceProviderEntity = await GetServiceProvider(uow.ServiceProviderRepository, samlProviderUpdateRequest.ClientId);

                // The snapshot must be taken before any assignment below, since the entity is
                // mutated in place; collections are copied into new lists so later replacement or
                // edits do not alter the "before" view.
                var original = new ServiceProviderWithName(
                    Clone(serviceProviderEntity.ServiceProvider),
                    serviceProviderEntity.Name,
                    serviceProviderEntity.Identifier);
                
                var serviceProvider = serviceProviderEntity.ServiceProvider;
                serviceProvider.SignAssertions = samlProviderUpdateRequest.SignAssertions;
                serviceProvider.EncryptAssertions = samlProviderUpdateRequest.EncryptAssertions;
                serviceProvider.RequireSamlMessageDestination = samlProviderUpdateRequest.RequireSamlMessageDestination;
                serviceProvider.AllowIdpInitiatedSso = samlProviderUpdateRequest.AllowIdpInitiatedSso;
                serviceProvider.RequireAuthenticationRequestsSigned = samlProviderUpdateRequest.RequireAuthenticationRequestsSigned;
                serviceProvider.NameIdentifierFormat = samlProviderUpdateRequest.NameIdentifierFormat;
                serviceProvider.ArtifactDeliveryBindingType = samlProviderUpdateRequest.ArtifactDeliveryBindingType;
                serviceProvider.RequireSignedArtifactResponses = samlProviderUpdateRequest.RequireSignedArtifactResponses;
                serviceProvider.RequireSignedArtifactResolveRequests = samlProviderUpdateRequest.RequireSignedArtifactResolveRequests;

                // Endpoint and claim-map collections are replaced wholesale, not merged, so
                // anything absent from the request is dropped.
                serviceProvider.SingleLogoutServices = samlProviderUpdateRequest.SingleLogoutServices.Select(MapServiceToEntity<SingleLogoutService>).ToList();
                serviceProvider.AssertionConsumerServices = samlProviderUpdateRequest.AssertionConsumerServices.Select(MapServiceToEntity<AssertionConsumerService>).ToList();
                serviceProvider.ArtifactResolutionServices = samlProviderUpdateRequest.ArtifactResolutionServices.Select(MapServiceToEntity<ArtifactResolutionService>).ToList();
                // Claim mappings are stored sorted by original claim type, giving a stable order
                // regardless of the request dictionary's enumeration order.
                serviceProvider.ClaimsMapping = samlProviderUpdateRequest.ClaimMappings.OrderBy(kvp => kvp.Key).Select(kvp => new SamlClaimMap
                {
                    OriginalClaimType = kvp.Key,
                    NewClaimType = kvp.Value,
                }).ToList();

                await uow.Commit();
                return new SamlServiceProviderUpdateResult(mapEntity(original), mapEntity(serviceProviderEntity));
            }
        }

        public async Task<CertificateUpdateResult> SetEncryptionCertificate(string clientId, X509Certificate2 certificate)
        {
            using (var uow = uowFactory.Create())
            {
                X509Certificate2? previousCertificate = null;

                var serviceProviderEntity = await GetServiceProvider(uow.ServiceProviderRepository, clientId);

                // The previous encryption certificate is decoded before overwrite so the result
                // can report both old and new; null when none was set.
                var previousCertBytes = serviceProviderEntity.ServiceProvider.EncryptionCertificate;
                if (previousCertBytes != null)
                {
                    previousCertificate = new X509Certificate2(previousCertBytes);
                }

                // Only RawData is stored, so any private key on the supplied certificate is never
                // persisted.
                serviceProviderEntity.ServiceProvider.EncryptionCertificate = certificate.RawData;
                await uow.Commit();
                return new CertificateUpdateResult(new SamlServiceProvider(serviceProviderEntity), previousCertificate, certificate);
            }
        }

        public async Task<AddCertificateResult> AddSigningCertificate(string clientId, X509Certificate2 certificate)
        {
            using (var uow = uowFactory.Create())
            {
                var serviceProviderEntity = await GetServiceProvider(uow.ServiceProviderRepository, clientId);

                // Duplicate check compares against each stored certificate parsed from its raw
                // bytes; a match throws before anything is added or committed.
                if (serviceProviderEntity.ServiceProvider.SigningCertificates.Any(x =>
                        new X509Certificate2(x.Certificate).Equals(certificate)))
                {
                    throw new DuplicateCertificateException();
                }

                serviceProviderEntity.ServiceProvider.SigningCertificates.Add(new SigningCertificate
                {
                    Certificate = certificate.RawData,
                });

                await uow.Commit();
                return new AddCertificateResult(new SamlServiceProvider(serviceProviderEntity), certificate);
            }
        }

        public async Task<RemoveCertificateResult> RemoveSigningCertificate(string clientId, string thumbprint)
        {
            using (var uow = uowFactory.Create())
            {
                var serviceProviderEntity = await GetServiceProvider(uow.ServiceProviderRepository, clientId);
                // Removes every stored signing certificate whose thumbprint matches exactly; the
                // comparison is case-sensitive, and no match still commits and succeeds.
                serviceProviderEntity.ServiceProvider.SigningCertificates.RemoveAll(c => new X509Certificate2(c.Certificate).Thumbprint == thumbprint);
                await uow.Commit();
                return new RemoveCertificateResult(new SamlServiceProvider(serviceProviderEntity), thumbprint);
            }
        }

        public async Task<RemoveCertificateResult> RemoveEncryptionCertificate(string clientId)
        {
            using (var uow = uowFactory.Create())
            {
                // Stays empty when no encryption certificate existed, so removal is idempotent and
                // reports "" rather than failing.
                var previousThumbprint = "";
                var serviceProviderEntity = await GetServiceProvider(uow.ServiceProviderRepository, clientId);
                if (serviceProviderEntity.ServiceProvider.EncryptionCertificate != null)
                {
                    previousThumbprint = new X509Certificate2(serviceProviderEntity.ServiceProvider.EncryptionCertificate).Thumbprint;
                }

                serviceProviderEntity.ServiceProvider.EncryptionCertificate = null;

                await uow.Commit();
                return new RemoveCertificateResult(new SamlServiceProvider(serviceProviderEntity), previousThumbprint);
            }
        }

        private async Task<ServiceProviderWithName> GetServiceProvider(IServiceProviderRepository repository, string clientId)
        {
            var clientEntity = await repository.GetByClientIdWithExtendedClient(clientId);
            if (clientEntity == null) throw new NoSuchSamlServiceProviderException($"{clientId} is not a Saml client");
            return clientEntity;
        }

        /// <summary>
        /// Collections are shallow-copied: new lists, but claim maps and signing certificates share
        /// element instances with the original; service endpoints are copied per element.
        /// </summary>
        private static ServiceProvider Clone(ServiceProvider serviceProvider)
        {
            return new ServiceProvider
            {
                EntityId = serviceProvider.EntityId,
                ClaimsMapping = serviceProvider?.ClaimsMapping?.ToList(),
                SignAssertions = serviceProvider.SignAssertions,
                EncryptAssertions = serviceProvider.EncryptAssertions,
                SigningCertificates = serviceProvider?.SigningCertificates?.ToList(),
                EncryptionCertificate = serviceProvider.EncryptionCertificate,
                RequireSamlMessageDestination = serviceProvider.RequireSamlMessageDestination,
                AllowIdpInitiatedSso = serviceProvider.AllowIdpInitiatedSso,
                RequireAuthenticationRequestsSigned = serviceProvider.RequireAuthenticationRequestsSigned,
                NameIdentifierFormat = serviceProvider.NameIdentifierFormat,
                ArtifactDeliveryBindingType = serviceProvider.ArtifactDeliveryBindingType,
                RequireSignedArtifactResponses = serviceProvider.RequireSignedArtifactResponses,
                RequireSignedArtifactResolveRequests = serviceProvider.RequireSignedArtifactResolveRequests,
                SingleLogoutServices = serviceProvider?.SingleLogoutServices?.Select(CopyService<SingleLogoutService>).ToList(),
                AssertionConsumerServices = serviceProvider?.AssertionConsumerServices?.Select(CopyService<AssertionConsumerService>).ToList(),
                ArtifactResolutionServices = serviceProvider?.ArtifactResolutionServices?.Select(CopyService<ArtifactResolutionService>).ToList(),
            };
        }

        private static T CopyService<T>(T sls) where T : Service, new()
        {
            return new T
            {
                Index = sls.Index,
                Binding = sls.Binding,
                Location = sls.Location,
                IsDefault = sls.IsDefault,
            };
        }

        private T MapServiceToEntity<T>(ISamlService ls) where T : Service, new()
        {
            return new T
            {
                Index = ls.Index,
                Binding = ls.Binding,
                IsDefault = ls.IsDefault,
                Location = ls.Location,
            };
        }
    }
