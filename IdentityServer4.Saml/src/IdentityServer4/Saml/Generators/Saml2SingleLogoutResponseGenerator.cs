/*
 * Builds the LogoutResponse that answers a validated SAML logout request. The base response
 * generator calls CreateResponse with the validated message and the issuer URI. Every response has
 * a success status, is addressed to the request's response destination, and is tied back to the
 * request through InResponseTo.
 */
using Microsoft.Extensions.Logging;

using Cydetra.IdentityModel.Metadata;
using Microsoft.IdentityModel.Tokens.Saml2;

using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using IdentityServer4.Services;

using System;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Generators
{
    public class Saml2SingleLogoutResponseGenerator : BaseResponseGenerator, ISaml2SingleLogoutResponseGenerator
    {
        private readonly IDateTimeService dateTimeService;

        public Saml2SingleLogoutResponseGenerator(ISamlBindingService bindingService, IKeyMaterialService keys, IDateTimeService dateTimeService, ILogger<ISaml2SingleLogoutResponseGenerator> logger)
            : base(bindingService, keys, logger)
        {
            this.dateTimeService = dateTimeService ?? throw new System.ArgumentNullException(nameof(dateTimeService));
        }

        /// <summary>
        /// Nothing here awaits, so the finished response is wrapped in an already completed task.
        /// </summary>
        protected override Task<Saml2Response> CreateResponse(ValidatedSamlMessage request, string issuerUri)
        {
            var issueInstant = dateTimeService.GetCurrentUtcDateTime();
            
            // Rejects a null message as well as any other message type, since only a Saml2Request
            // supplies the Id echoed below.
            if (!(request.Message is Saml2Request))
            {
                throw new InvalidOperationException("SAMLResponse generator received null SAMLRequest");
            }
            
            // Destination is parsed from ResponseDestination.Location, and the Uri constructor
            // throws if that location is not an absolute URI.
            var response = new Saml2Response
            {
                Type = "LogoutResponse",
                Issuer = new EntityId(issuerUri),
                IssueInstant = issueInstant.ToSaml2DateTimeString(),
                Destination = new Uri(request.ResponseDestination.Location),
                InResponseTo = request.Message.Id,
                Status = "urn:oasis:names:tc:SAML:2.0:status:Success"
            };

            return Task.FromResult(response);
        }
    }
}
