using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
    /// <summary>
    /// The claims that users may edit on their own accounts.
    /// </summary>
    public interface IUserClaimsService
    {
        Task<UserClaim> GetUserEditableClaims(User user);
        Task<User> UpdateUserEditableClaims(UserClaim userClaim);
    }
}
