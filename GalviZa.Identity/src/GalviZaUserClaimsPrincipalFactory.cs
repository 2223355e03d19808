/*
 * Turns a GalviZa user into the claims principal used for the ID token, starting from the base
 * Identity factory and then reshaping its first identity into OpenID Connect style claim names.
 * The username claim is renamed, a name claim is guaranteed, and given and family names are added
 * when not blank. Email and phone claims appear only when the user manager supports them and the
 * value is not blank, each paired with a verified flag.
 */
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;

namespace GalviZa.Identity;

/// <summary>
/// Used to convert an GalviZa user into a ClaimsPrincipal for the IdP to use as the id token.
/// </summary>
/// <typeparam name="TUser">The type of the user.</typeparam>
/// <typeparam name="TRole">The type of the role.</typeparam>
/// <seealso cref="Microsoft.AspNetCore.Identity.UserClaimsPrincipalFactory{TUser, TRole}" />
public class GalviZaUserClaimsPrincipalFactory<TUser, TRole> :
    UserClaimsPrincipalFactory<TUser, TRole> where TUser : GalviZaUser where TRole : GalviZaRole
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GalviZaUserClaimsPrincipalFactory{TUser, TRole}"/> class.
    /// </summary>
    /// <param name="userManager">The user manager.</param>
    /// <param name="roleManager">The role manager.</param>
    /// <param name="optionsAccessor">The options accessor.</param>
    public GalviZaUserClaimsPrincipalFactory(UserManager<TUser> userManager, RoleManager<TRole> roleManager, IOptions<IdentityOptions> optionsAccessor)
        : base(userManager, roleManager, optionsAccessor)
    {
    }

        /// <inheritdoc />
        public override async Task<ClaimsPrincipal> CreateAsync(TUser user)
        {
            var principal = await base.CreateAsync(user);
            // All added claims go onto this first identity only; any other identities on the
            // principal are left as the base created them.
            var identity = principal.Identities.First();
            var username = await UserManager.GetUserNameAsync(user);

            // The base claim is found by both the configured type and the value, so it is removed
            // only if it still holds this user's name.
            var usernameClaim =
                identity.FindFirst(x => x.Type == Options.ClaimsIdentity.UserNameClaimType && x.Value == username);
            if (usernameClaim is not null)
            {
                identity.RemoveClaim(usernameClaim);
                identity.AddClaim(new Claim("preferred_username", username));
            }

            // If the configured username type were "name", the removal above would take it away
            // and this step puts it back with the username; otherwise a missing name claim gets
            // the username.
            if (!identity.HasClaim(x => x.Type == "name"))
            {
                identity.AddClaim(new Claim("name", username));
            }

            // Null, empty or whitespace-only names add no claim, so a user with only a last name
            // gets family_name alone.
            if (!string.IsNullOrWhiteSpace(user.FirstName))
            {
                identity.AddClaim(new Claim("given_name", user.FirstName));
            }

            if (!string.IsNullOrWhiteSpace(user.LastName))
            {
                identity.AddClaim(new Claim("family_name", user.LastName));
            }

            if (UserManager.SupportsUserEmail)
            {
                var email = await UserManager.GetEmailAsync(user);
                if (!string.IsNullOrWhiteSpace(email))
                {
                    // The verified flag is the string "true" or "false" tagged with the Boolean
                    // value type, and is emitted only alongside the email itself.
                    identity.AddClaims(new[]
                    {
                        new Claim("email", email),
                        new Claim("email_verified", await UserManager.IsEmailConfirmedAsync(user) ? "true" : "false", ClaimValueTypes.Boolean)
                    });
                }
            }
            
            if (UserManager.SupportsUserPhoneNumber)
            {
                var phoneNumber = await UserManager.GetPhoneNumberAsync(user);
                if (!string.IsNullOrWhiteSpace(phoneNumber))
                {
                    identity.AddClaims(new[]
                    {
                        new Claim("phone_number", phoneNumber),
                        new Claim("phone_number_verified", await UserManager.IsPhoneNumberConfirmedAsync(user) ? "true" : "false", ClaimValueTypes.Boolean)
                    });
                }
            }

            // The same principal object from the base factory is returned, with its identity
            // changed in place.
            return principal;
        }
}
