using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Identity
{
    /// <summary>
    /// A user validator that the console's user manager runs on create and update.
    /// </summary>
    public interface IGalviZaUserValidator<TUser> : IUserValidator<TUser> where TUser : class
    {
    }
}
