/*
 * Builds the SAML LogoutRequest sent for the user signed in on the current HTTP request. The base
 * request generator supplies the issuer and destination to CreateRequest, and this class adds the
 * NameID, timestamps and logout reason. The NameID value comes from the first claim on the current
 * user whose type matches NameIdClaimType in the SP options. The user must therefore be
 * authenticated and carry that claim, or no request is built.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using Cydetra.IdentityModel.Metadata;
using Microsoft.IdentityModel.Tokens.Saml2;

using IdentityServer4.Extensions;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;

using System;

namespace IdentityServer4.Saml.Generators
{
    public class Saml2SingleLogoutRequestGenerator : BaseRequestGenerator, ISaml2SingleLogoutRequestGenerator
    {
        private readonly IDateTimeService dateTimeService;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly SamlSpOptions samlOptions;
        private readonly ILogger<ISaml2SingleSignOnRequestGenerator> logger;

        public Saml2SingleLogoutRequestGenerator(
            ISamlBindingService bindingService,
            IDateTimeService dateTimeService,
            IHttpContextAccessor httpContextAccessor,
            SamlSpOptions samlOptions,
            ILogger<ISaml2SingleSignOnRequestGenerator> logger)
            : base(bindingService, samlOptions, logger)
        {
            this.dateTimeService = dateTimeService ?? throw new System.ArgumentNullException(nameof(dateTimeService));
            this.httpContextAccessor = httpContextAccessor ?? throw new System.ArgumentNullException(nameof(httpContextAccessor));
            this.samlOptions = samlOptions ?? throw new System.ArgumentNullException(nameof(samlOptions));
            this.logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Reads the clock once so that IssueInstant and NotOnOrAfter derive from the same instant.
        /// </summary>
        protected override Saml2Request CreateRequest(EntityId issuer, Uri destination)
        {
            DateTime utcDateTime = dateTimeService.GetCurrentUtcDateTime();

            logger.LogDebug($"Using claim type of '{samlOptions.NameIdClaimType}' for logout NameID");
            // Needs a current HttpContext. Without an authenticated user there is no NameID to
            // send, so this throws instead of building a request.
            if (!httpContextAccessor.HttpContext.User.IsAuthenticated())
            {
                logger.LogError($"Cannot generate logout request without authenticated user");
                throw new InvalidOperationException($"No authenticated user");
            }

            // When the user has several claims of this type, only the first one is used.
            var nameIdClaim = httpContextAccessor.HttpContext.User.FindFirst(samlOptions.NameIdClaimType);
            if (nameIdClaim?.Value == null)
            {
                logger.LogError($"Cannot find claim with type of '{samlOptions.NameIdClaimType}' for logout NameID. Please set 'NameIdClaimType' to a different value.");
                throw new InvalidOperationException($"Invalid NameID claim type");
            }
            
            // NotOnOrAfter is two minutes after IssueInstant: a request issued at 10:00:00 expires
            // at 10:02:00. The NameID carries only the claim value with no format, and the reason
            // is fixed to user-initiated logout.
            return new Saml2Request
            {
                Type = "LogoutRequest",
                Destination = destination,
                Issuer = issuer,
                NameId = new Saml2NameIdentifier(nameIdClaim.Value),
                IssueInstant = utcDateTime.ToSaml2DateTimeString(),
                NotOnOrAfter = utcDateTime.AddMinutes(2d).ToSaml2DateTimeString(),
                Reason = "urn:oasis:names:tc:SAML:2.0:logout:user",
            };
        }
    }
}
