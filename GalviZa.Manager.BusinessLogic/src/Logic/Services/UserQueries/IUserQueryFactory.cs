/*
 * Factory for the user query variants: general, by role, is-in-role, and with roles and claims.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
    public interface IUserQueryFactory
    {
        IUserQuery GetUserCreate(bool emptyConditions, bool includeCollections);
        IUserRoleQuery GetByRoleCreate();
        IUserIsInRoleQuery CreateGetUserIsInRole();
        IUserQuery GetUserWithRolesAndClaimsCreate();
    }
}
