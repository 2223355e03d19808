using GalviZa.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Identity
{
    /// <summary>
    /// Builds a user manager that works on the given context.
    /// </summary>
    public interface IUserManagerFactory
    {
        IUserManager Create(GalviZaDbContext context);
    }
}
