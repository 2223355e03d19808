using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Validation.Validators
{
    /// <summary>
    /// Finds the service provider that issued the message, and the host's client for it; for a
    /// LogoutRequest also the SLO endpoint the response goes to.
    /// </summary>
    internal class ServiceProviderValidator : ValidatorDecorator
    {
        private readonly ISamlClientStore clientStore;
        private readonly IServiceProviderStore serviceProviderStore;
        private readonly ISamlEndpointService endpointService;

        public ServiceProviderValidator(ISamlClientStore clientStore, IServiceProviderStore serviceProviderStore, ISamlEndpointService endpointService, IValidator validator)
            : base(validator)
        {
            this.clientStore = clientStore ?? throw new ArgumentNullException(nameof(clientStore));
            this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
            this.endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
        }

        public override async Task<SamlValidationResult> Validate()
        {
            var result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            var message = result.ValidatedMessage;
            var issuer = message.Message?.Issuer?.Id;
            if (string.IsNullOrWhiteSpace(issuer))
            {
                return Invalid(message, "Invalid Service Provider", "SAML message has no issuer");
            }

            var client = await clientStore.FindClientById(issuer);
            if (client == null)
            {
                return Invalid(message, "Invalid Service Provider", "Unrecognized SAML service provider - cannot find Client configuration");
            }

            // A registered client that uses a different protocol is rejected.
            if (client.ProtocolType != "saml2p")
            {
                return Invalid(message, "Invalid Service Provider", "Client is not configured for SAML2P");
            }

            var serviceProvider = await serviceProviderStore.FindServiceProviderByEntityId(issuer);
            if (serviceProvider == null)
            {
                return Invalid(message, "Invalid Service Provider", "Unrecognized SAML service provider - cannot find SP configuration");
            }

            message.Client = client;
            message.ServiceProvider = serviceProvider;
            message.EntityId = issuer;

            if (message.Message.Type == "LogoutRequest")
            {
                try
                {
                    message.ResponseDestination = endpointService.GetSloEndpoint(serviceProvider.SingleLogoutServices);
                }
                catch (ArgumentException exception)
                {
                    return Invalid(message, "Invalid Service Provider", exception.Message);
                }

                if (message.ResponseDestination == null)
                {
                    return Invalid(message, "Invalid Service Provider", "Unable to determine correct SLO endpoint");
                }
            }

            return new SamlValidationResult(message);
        }
    }
}
