/*
 * Service-provider variant of the name ID validator. It passes the base class the option that
 * requires an authenticated user for logout requests. It gets the current user's name ID from the
 * configured sign-out scheme and name ID claim type, and ignores the message.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using System.Security.Claims;

namespace Cydetra.Saml.Validation.Validators
{
    internal class SamlSpNameIdValidator : SamlBaseNameIdValidator
    {
        private readonly ISamlNameIdService nameIdService;
        private readonly SamlSpOptions samlOptions;

        public SamlSpNameIdValidator(ISamlNameIdService nameIdService, SamlSpOptions samlOptions, IValidator validator)
            : base(nameIdService, samlOptions.RequireAuthenticatedUserForLogoutRequests, validator)
        {
            this.nameIdService = nameIdService;
            this.samlOptions = samlOptions;
        }

        protected override Task<Saml2NameIdentifier> GetUserNameId(ValidatedSamlMessage message)
        {
            return nameIdService.GetCurrentUser(samlOptions.SignOutScheme, samlOptions.NameIdClaimType);
        }

        /// <summary>
        /// No extra claims are supplied: every message gets a new empty list.
        /// </summary>
        protected override Task<IList<Claim>> GetUserClaims(ValidatedSamlMessage message)
        {
            return Task.FromResult<IList<Claim>>(new List<Claim>());
        }
    }
}
