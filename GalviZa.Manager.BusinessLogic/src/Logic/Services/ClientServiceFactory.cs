/*
 * Builds client services the same way as the other factory, but it also holds an
 * IDatabaseValidator and offers it to the type-specific constructors. Only the Saml entry passes
 * the validator on. The WsFed entry discards it, and the plain ClientService from Create() never
 * receives it. Any type without a table entry falls back to Create().
 */
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class ClientServiceFactory : IClientServiceFactory
{
    private readonly IUnitOfWorkFactory factory;
    private readonly IValidator<Client> clientValidator;
    private readonly IMapper<NewGenericWizardClient, Client> genericClientMapper;
    private readonly ILookupNormalizer normalizer;
    private readonly ILicenseValidationService licensingService;
    /// <summary>
    /// Only SamlClientService receives this validator. Services built by Create() or for WsFed run
    /// without it.
    /// </summary>
    private readonly IDatabaseValidator databaseValidator;

    public ClientServiceFactory(IUnitOfWorkFactory factory, IValidator<Client> clientValidator,
        IMapper<NewGenericWizardClient, Client> genericClientMapper, ILookupNormalizer normalizer,
        ILicenseValidationService licensingService, IDatabaseValidator databaseValidator)
    {
        this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
        this.clientValidator = clientValidator ?? throw new ArgumentNullException(nameof(clientValidator));
        this.genericClientMapper = genericClientMapper ?? throw new ArgumentNullException(nameof(genericClientMapper));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.licensingService = licensingService ?? throw new ArgumentNullException(nameof(licensingService));
        // A null validator is rejected here even though some services never use it.
        this.databaseValidator = databaseValidator ?? throw new ArgumentNullException(nameof(databaseValidator));
    }

    /// <summary>
    /// Both lambdas share the six-parameter delegate signature. The WsFed entry discards the
    /// validator with '_', so WsFederationService keeps its five-argument constructor.
    /// </summary>
    private static readonly Dictionary<GenericClientType, NewClientService> Factories = new()
    {
        [GenericClientType.Saml] =
            (f, cv, gcm, n, ls, dv) => new SamlClientService(f, cv, gcm, n, ls, dv),
        [GenericClientType.WsFed] =
            (f, cv, gcm, n, ls, _) => new WsFederationService(f, cv, gcm, n, ls)
    };

    public IClientService Create()
    {
        return new ClientService(this.factory, this.clientValidator, this.genericClientMapper, this.normalizer,
            this.licensingService);
    }

    public IClientService Create(GenericClientType clientType)
    {
        // The out variable 'factory' shadows the field, so this.factory is needed here. Example:
        // WsFed resolves to a WsFederationService. An unmapped type goes through Create() and gets
        // no database validator.
        return Factories.TryGetValue(clientType, out var factory)
            ? factory(this.factory, this.clientValidator, this.genericClientMapper, this.normalizer,
                this.licensingService, this.databaseValidator)
            : Create();
    }

    /// <summary>
    /// The delegate includes the database validator so that one signature fits every table entry,
    /// whether the entry uses it or not.
    /// </summary>
    private delegate IClientService NewClientService(IUnitOfWorkFactory factory, IValidator<Client> clientValidator,
        IMapper<NewGenericWizardClient, Client> clientMapper, ILookupNormalizer normalizer,
        ILicenseValidationService licenseValidator, IDatabaseValidator databaseValidator);
}
