/*
 * Builds client services that all share one set of dependencies, injected once into this factory.
 * The constructor rejects any null dependency. Each Create call then passes those same stored
 * instances to a new service. Create(GenericClientType) looks the requested type up in a static
 * table of constructor delegates: Saml and WsFed get their own service classes, and any other
 * value falls back to the plain ClientService from Create().
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators.Services;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using Microsoft.AspNetCore.Identity;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    /// <summary>
    /// Creates ClientService instances injecting dependencies from the container
    /// </summary>
    public class ClientServiceFactory : IClientServiceFactory
    {
        /// <summary>
        /// The field keeps the same instance for every service this factory creates; both Create
        /// overloads pass it on unchanged.
        /// </summary>
        private readonly IUnitOfWorkFactory factory;
        private readonly IValidator<Client> clientValidator;
        private readonly IMapper<NewGenericWizardClient, Client> genericClientMapper;
        private readonly ILookupNormalizer normalizer;
        private readonly ILicenseValidationService licensingService;

        public ClientServiceFactory(IUnitOfWorkFactory factory, IValidator<Client> clientValidator, IMapper<NewGenericWizardClient, Client> genericClientMapper, ILookupNormalizer normalizer, ILicenseValidationService licensingService)
        {
            // These checks fail at construction, so neither Create overload can later hand a null
            // dependency to a service.
            this.factory = factory ?? throw new System.ArgumentNullException(nameof(factory));
            this.clientValidator = clientValidator ?? throw new System.ArgumentNullException(nameof(clientValidator));
            this.genericClientMapper = genericClientMapper ?? throw new System.ArgumentNullException(nameof(genericClientMapper));
            this.normalizer = normalizer ?? throw new System.ArgumentNullException(nameof(normalizer));
            this.licensingService = licensingService ?? throw new System.ArgumentNullException(nameof(licensingService));
        }

        /// <summary>
        /// Create a client service using injected dependencies
        /// </summary>
        /// <returns>ClientService instance</returns>
        public IClientService Create()
        {
            // Each call returns a new ClientService, but the dependencies it receives are the
            // shared fields, not fresh copies.
            return new ClientService(factory, clientValidator, genericClientMapper, normalizer, licensingService);
        }

        /// <summary>
        /// Delegate to instantiate an IClientService
        /// </summary>
        /// <returns>IClientService instance</returns>
        private delegate IClientService NewClientService(IUnitOfWorkFactory factory, IValidator<Client> clientValidator, IMapper<NewGenericWizardClient, Client> clientMapper, ILookupNormalizer normalizer, ILicenseValidationService licenseValidator);

        /// <summary>
        /// The table is static, so all factory instances use the same entries. That is why each
        /// lambda takes the dependencies as parameters instead of reading instance fields. Adding a
        /// client type means adding an entry here.
        /// </summary>
        private static readonly Dictionary<GenericClientType, NewClientService> factories = new Dictionary<GenericClientType, NewClientService> {
            [GenericClientType.Saml] =  (f, cv, gcm, n, ls) => { return new SamlClientService(f, cv, gcm, n, ls); },
            [GenericClientType.WsFed] = (f, cv, gcm, n, ls) => { return new WsFederationService(f, cv, gcm, n, ls); }
        };

        /// <summary>
        /// Creates an IClientService instance according to the clientType type requested
        /// </summary>
        /// <param name="clientType">Type of client service to create</param>
        /// <returns>The newly created service instance</returns>
        public IClientService Create(GenericClientType clientType)
        {
            // The out variable 'factory' shadows the field, so the call below needs this.factory
            // to reach the unit-of-work factory. Example: GenericClientType.Saml finds an entry
            // and yields a SamlClientService.
            if (factories.TryGetValue(clientType, out NewClientService factory))
            {
                return factory(this.factory, this.clientValidator, this.genericClientMapper, this.normalizer, this.licensingService);
            }
            // A type with no table entry is not an error; it quietly falls back to a plain
            // ClientService.
            return Create();
        }
    }
}
