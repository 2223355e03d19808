using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    /// <summary>
    /// The user validator that the console's user manager runs on create and update: ASP.NET
    /// Identity's (the one AddIdentity registers): a user name is required, of the allowed characters
    /// and not taken by another user; the email is checked as IdentityOptions.User asks.
    /// </summary>
    public class GalviZaUserValidator<TUser> : UserValidator<TUser>, IGalviZaUserValidator<TUser> where TUser : class
    {
        public GalviZaUserValidator(IdentityErrorDescriber errors) : base(errors)
        {
        }
    }
}
