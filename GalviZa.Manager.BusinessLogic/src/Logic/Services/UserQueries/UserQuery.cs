/*
 * Base class for user queries that narrows an IQueryable of users according to which of the
 * active, blocked and deleted flags of a UserState are set. Each filter is composed as a Where
 * clause onto the source, so nothing is enumerated here.
 */
using System.Linq;
using GalviZa.Identity;
using Cydetra.CustomIdentity.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
    /// <summary>
    /// Information related to custom db queries for a given entity
    /// </summary>
    public abstract class UserQuery
    {
        /// <summary>
        /// Setting all three flags or none of them returns the source unchanged. The two-flag cases
        /// are tested before the single-flag ones; otherwise, for example, Active plus Blocked
        /// would be caught by the Active test and lose its blocked users.
        /// </summary>
        protected IQueryable<GalviZaUser> TranslateUserState(IQueryable<GalviZaUser> source, UserState state)
        {
            if (state.Active && state.Blocked && state.Deleted)
            {
                return source;
            }

            if (!state.Active && !state.Blocked && !state.Deleted)
            {
                return source;
            }

            if (state.Active && state.Blocked)
            {
                source = source.Where(x => !x.IsDeleted);
                return source;
            }

            // Keeps every user who is not blocked, so a user who is both deleted and blocked is
            // excluded.
            if (state.Active && state.Deleted)
            {
                source = source.Where(x => !x.IsBlocked);
                return source;
            }

            if (state.Blocked && state.Deleted)
            {
                source = source.Where(x => x.IsDeleted || x.IsBlocked);
                return source;
            }

            if (state.Active)
            {
                // "Active" means neither deleted nor blocked.
                source = source.Where(x => !x.IsDeleted && !x.IsBlocked);
                return source;
            }

            if (state.Blocked)
            {
                // A blocked user who is also deleted is left out here and is counted under Deleted
                // instead.
                source = source.Where(x => x.IsBlocked && !x.IsDeleted);
                return source;
            }

            if (state.Deleted)
            {
                // Deleted users are kept whether or not they are blocked.
                source = source.Where(x => x.IsDeleted);
                return source;
            }

            return source;
        }
    }
}
