/*
 * Groups user, role and claim type access behind a single Commit, and is IDisposable.
 */
using GalviZa.Manager.BusinessLogic.Logic.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Identity
{
    public interface IIdentityUnitOfWork : IDisposable
    {
        IUserManager UserManager { get; }

        IRoleManager RoleManager { get; }

        IGalviZaClaimTypeRepository ClaimTypeRepository { get; }

        Task Commit();
    }
}
