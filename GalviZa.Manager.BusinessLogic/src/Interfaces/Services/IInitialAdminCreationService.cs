using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
    /// <summary>
    /// Creates the first administrator in place of the default one that the bootstrap made, and
    /// removes that default user.
    /// </summary>
    public interface IInitialAdminCreationService
    {
        Task<User> CreateInitialAdmin(User user, string password);
        Task DeleteDefaultUser();
    }
}
