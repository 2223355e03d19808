/*
 * Builds the AuthnRequest this service provider sends to an identity provider. The base request
 * generator supplies the issuer and destination to CreateRequest, and the rest comes from the SP
 * options and the current HTTP request. The assertion consumer URL is computed from the current
 * HttpContext through GetSamlSpAcsEndpoint, so the request must be built while an HTTP request is
 * in progress.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using Cydetra.IdentityModel.Metadata;
using Microsoft.IdentityModel.Tokens.Saml2;

using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;

using System;

namespace IdentityServer4.Saml.Generators
{
    public class Saml2SingleSignOnRequestGenerator : BaseRequestGenerator, ISaml2SingleSignOnRequestGenerator
    {
        private readonly IDateTimeService dateTimeService;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly SamlSpOptions samlOptions;

        public Saml2SingleSignOnRequestGenerator(
            ISamlBindingService bindingService,
            IDateTimeService dateTimeService,
            IHttpContextAccessor httpContextAccessor,
            SamlSpOptions samlOptions,
            ILogger<ISaml2SingleSignOnRequestGenerator> logger)
            : base(bindingService, samlOptions, logger)
        {
            this.dateTimeService = dateTimeService ?? throw new System.ArgumentNullException(nameof(dateTimeService));
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
        }

        protected override Saml2Request CreateRequest(EntityId issuer, Uri destination)
        {
            DateTime utcDateTime = dateTimeService.GetCurrentUtcDateTime();
            
            // ForceAuthentication and ProtocolBinding are copied straight from the options, and
            // IssueInstant uses the clock read above. The ACS value must be an absolute URI, or
            // the Uri constructor throws.
            return new Saml2Request
            {
                Type = "AuthnRequest",
                Version = "2.0",
                AssertionConsumerServiceUrl = new Uri(samlOptions.GetSamlSpAcsEndpoint(httpContextAccessor.HttpContext)),
                Destination = destination,
                Issuer = issuer,
                ForceAuthentication = samlOptions.ForceAuthentication,
                ProtocolBinding = samlOptions.ProtocolBinding,
                IssueInstant = utcDateTime.ToSaml2DateTimeString(),
            };
        }
    }
}
