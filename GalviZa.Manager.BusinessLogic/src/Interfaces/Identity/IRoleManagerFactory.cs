using GalviZa.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Identity
{
    /// <summary>
    /// Builds a role manager that works on the given context.
    /// </summary>
    public interface IRoleManagerFactory
    {
        IRoleManager Create(GalviZaDbContext context);
    }
}
