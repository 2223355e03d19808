/*
 * Ties a parsed SAML request to its configured client and service provider and chooses where the
 * reply goes. After the wrapped validator succeeds, it finds the client and SP by the issuer ID,
 * fills in default claim mappings, picks an assertion consumer service for AuthnRequest or a
 * single logout service for LogoutRequest, then checks the request Destination against this
 * server's sso or slo endpoint. The first failed check returns an error result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Exceptions;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Stores.Interfaces;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using IdentityServer4.Stores;

namespace IdentityServer4.Saml.Validation.Validators
{
    class ServiceProviderValidator : ValidatorDecorator
    {
        private readonly SamlIdpOptions options;
        private readonly IClientStore clientStore;
        private readonly IServiceProviderStore serviceProviderStore;

        public ServiceProviderValidator(
            IClientStore clientStore,
            IServiceProviderStore serviceProviderStore,
            SamlIdpOptions options,
            IValidator validator) : base(validator)
        {
            this.clientStore = clientStore ?? throw new ArgumentNullException(nameof(clientStore));
            this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }
        
        public override async Task<SamlValidationResult> Validate()
        {
            var validationResult = await base.Validate();
            if (validationResult.IsError)
            {
                return validationResult;
            }

            var message = validationResult.ValidatedMessage;
            // Earlier steps must already have parsed the message into a Saml2Request; anything
            // else, null included, throws ValidatorException instead of returning an error result.
            var request = message.Message as Saml2Request;

            if (request == null)
            {
                throw new ValidatorException();
            }
            
            // The issuer ID serves as both the client ID and the SP entity ID, so both stores need
            // an entry under the same value.
            var client = await clientStore.FindClientByIdAsync(request.Issuer.Id);
            if (client == null)
            {
                return Invalid(message, "Invalid Service Provider", "Unrecognized SAML service provider - cannot find Client configuration");
            }

            if (client.ProtocolType != "saml2p")
            {
                return Invalid(message, "Invalid Service Provider", "Client is not configured for SAML2P");
            }
            // Client is attached before the SP lookup, so it remains on the message even if a
            // later check fails.
            message.Client = client;
            
            var serviceProvider = await serviceProviderStore.FindServiceProviderByEntityIdAsync(request.Issuer.Id);
            if (serviceProvider == null)
            {
                return Invalid(message, "Invalid Service Provider", "Unrecognized SAML service provider - cannot find SP configuration");
            }

            // An SP with no claim mappings gets the default mapping from options, assigned onto
            // the object the store returned.
            if (serviceProvider.ClaimsMapping == null || !serviceProvider.ClaimsMapping.Any())
            {
                serviceProvider.ClaimsMapping = options.DefaultClaimMapping;
            }
            
            // Only AuthnRequest and LogoutRequest choose a response endpoint; other types leave
            // ResponseDestination unset and go straight to the destination check.
            if (request.Type == "AuthnRequest")
            {
                Service sso = null;

                // If there's an ACS URL try that first
                if (request.AssertionConsumerServiceUrl != null)
                {
                    // Location must equal the requested URL exactly as written; no match at all
                    // rejects the request.
                    var matchesAcsUrl = serviceProvider.AssertionConsumerServices.Where(x => x.Location == request.AssertionConsumerServiceUrl.OriginalString).ToList();
                    if (!matchesAcsUrl.Any())
                    {
                        return Invalid(message, "Invalid SAML Request", "Invalid ACS URL requested");
                    }

                    // Among URL matches the one with the requested binding, or HTTP-POST when none
                    // is given, is taken; for example, a URL that matches only a Redirect entry
                    // with no binding requested leaves sso null, so the fallbacks below pick the
                    // service.
                    var binding = request.ProtocolBinding ?? "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
                    sso = matchesAcsUrl.FirstOrDefault(x => x.Binding == binding);
                }
                // Otherwise match on the requested binding
                else if (request.ProtocolBinding != null)
                {
                    // Binding alone selects a service only when exactly one service has it; with
                    // zero or several matches the fallbacks decide.
                    var matchesBinding = serviceProvider.AssertionConsumerServices.Where(x => x.Binding == request.ProtocolBinding).ToList();
                    // If matched, and only one item found for that binding, then we can set it
                    if (matchesBinding.Count == 1)
                    {
                        sso = matchesBinding.First();
                    }
                }
                else if (request.AssertionConsumerServiceIndex != null)
                {
                    // The index is tried only when neither URL nor binding was supplied; an
                    // unmatched index also drops to the fallbacks.
                    sso = serviceProvider.AssertionConsumerServices.FirstOrDefault(x => x.Index == request.AssertionConsumerServiceIndex);
                }

                // Fall back to the default ACS, then to the lowest indexed HTTP-POST ACS
                if (sso == null)
                {
                    // With several services marked default, the first in list order wins.
                    sso = serviceProvider.AssertionConsumerServices.FirstOrDefault(x => x.IsDefault);
                }

                if (sso == null)
                {
                    // Last resort is the HTTP-POST service with the lowest Index; if there is none
                    // the request fails below.
                    sso = serviceProvider.AssertionConsumerServices.OrderBy(x => x.Index).FirstOrDefault(x => x.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST");
                }

                if (sso == null)
                {
                    return Invalid(message, "Invalid Service Provider", "Unable to determine correct ACS endpoint");
                }

                // This is used so that IS knows what ACS service we're using,
                // which in turn tells us what binding to use to send the message to the SP
                message.ResponseDestination = sso;
            }
            else if (request.Type == "LogoutRequest")
            {
                // Takes the default SLO service, else the first HTTP-Redirect one, else the first
                // entry; only an empty list fails.
                var slo = serviceProvider.SingleLogoutServices.FirstOrDefault(x => x.IsDefault) ??
                          serviceProvider.SingleLogoutServices.FirstOrDefault(x => x.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect") ??
                          serviceProvider.SingleLogoutServices.FirstOrDefault();

                if (slo == null)
                {
                    return Invalid(message, "Invalid Service Provider", "Unable to determine correct SLO endpoint");
                }
                message.ResponseDestination = slo;
            }
            
            // The destination is checked when required or when the request supplies one
            if (serviceProvider.RequireSamlMessageDestination || request.Destination != null)
            {
                // Reached when the SP requires a destination, so a missing one fails here.
                if (request.Destination == null)
                {
                    return Invalid(message, "Invalid SAML Request","Missing SAMLRequest Destination");
                }
                
                // this locates the endpoint for authn or logout messages
                var endpoint = message.BaseUrl!.EnsureTrailingSlash() + options.SamlEndpoint.EnsureTrailingSlash();

                // The expected endpoint joins BaseUrl and options.SamlEndpoint, each passed
                // through EnsureTrailingSlash, then appends sso or slo; other request types
                // compare against the joined path alone.
                if (request.Type == "AuthnRequest")
                {
                    endpoint += "sso";
                }
                
                if (request.Type == "LogoutRequest")
                {
                    endpoint += "slo";
                }

                // if they are NOT equal, then that's an error
                if (request.Destination.OriginalString != endpoint)
                {
                    // The comparison is exact, so differences in case or encoding fail.
                    return Invalid(message, "Invalid SAML Request","Invalid SAMLRequest Destination");
                }
            }

            // The SP is attached only once every check has passed.
            message.ServiceProvider = serviceProvider;
            return new SamlValidationResult(message);
        }
    }
}
