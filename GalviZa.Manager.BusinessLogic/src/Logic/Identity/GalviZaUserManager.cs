/*
 * Extends ASP.NET Core Identity's user manager with hard deletion, lookup of many users by id,
 * direct edits to user-role rows, and paged user searches run as stored procedures. Every search
 * goes through ExecuteFindUsersStoredProcedure, which opens the store's database connection if
 * needed and builds a stored-procedure command from a StoredProcedureBase. It then passes that
 * command to ReturnCountAndUsers, which reads a total count and one page of mapped rows. The
 * searches and the role edits share the DbContext reached through the store, so role edits stay
 * pending there until that context is saved.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Identity;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Cydetra.CustomIdentity.Models;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class GalviZaUserManager : UserManager<GalviZaUser>, IUserManager
    {
        /// <summary>
        /// Supplies the schema prefix put in front of every stored procedure name.
        /// </summary>
        private IAdminUIConfiguration _configuration;

        public GalviZaUserManager(IUserStore<GalviZaUser> store, IAdminUIConfiguration configuration, IOptions<IdentityOptions> options, IPasswordHasher<GalviZaUser> passwordHasher, IEnumerable<IGalviZaUserValidator<GalviZaUser>> userValidators, IEnumerable<IPasswordValidator<GalviZaUser>> passwordValidators, ILookupNormalizer keyNormalizer, IdentityErrorDescriber errors, IServiceProvider services, ILogger<UserManager<GalviZaUser>> logger) : base(store, options, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Deletes only when the store implements IHardDeleteUserStore; with any other store it
        /// returns a failed IdentityResult instead of throwing. The call runs with
        /// CancellationToken.None, so it cannot be cancelled.
        /// </summary>
        public async Task<IdentityResult> HardDeleteAsync(GalviZaUser user)
        {
            if (Store is IHardDeleteUserStore<GalviZaUser> hardDeleteStore)
            {
                return await hardDeleteStore.HardDeleteAsync(user, CancellationToken.None);
            }

            return IdentityResult.Failed(new IdentityError() { Description = "Unable to cast store" });
        }

        /// <summary>
        /// Exposes the protected base NormalizeName, applying the manager's configured lookup
        /// normalizer to any key.
        /// </summary>
        public string NormalizeKey(string key)
        {
            return base.NormalizeName(key);
        }

        /// <summary>
        /// The Contains filter runs as one query; ids with no matching user are skipped, so fewer
        /// users than ids can come back.
        /// </summary>
        public async Task<IEnumerable<GalviZaUser>> GetUsersById(IEnumerable<string> userIds)
        {
            return await Users.Where(user => userIds.Contains(user.Id)).ToListAsync();
        }

        public Task<(IEnumerable<GalviZaUser>, int)> FindMatchingUsers(UserSearchStoredProcedure storedProcedure)
        {
            return ExecuteFindUsersStoredProcedure(storedProcedure);
        }

        /// <summary>
        /// Assumes the store is an GalviZaUserStore. With any other store, the searches and
        /// the role attach and detach methods throw InvalidCastException.
        /// </summary>
        private GalviZaDbContext<GalviZaUser> Context => ((GalviZaUserStore)Store).Context;

        public Task<(IEnumerable<GalviZaUser>, int)> FindMatchingUsersInRole(UserSearchRoleStoredProcedure storedProcedure)
        {
            return ExecuteFindUsersStoredProcedure(storedProcedure);
        }

        /// <summary>
        /// Validates the arguments, then builds the is-in-role search from the role id, the search
        /// term, and the page number and size taken from pagination.
        /// </summary>
        public Task<(IEnumerable<LightweightUserIsInRole>, int)> GetUsersIsInRoleByStoredProc(string roleId, string searchTerm, UserState state, Pagination pagination)
        {
            System.ArgumentException.ThrowIfNullOrEmpty(roleId);
            System.ArgumentNullException.ThrowIfNull(state);
            System.ArgumentNullException.ThrowIfNull(pagination);

            var storedProcedure = new UserSearchIsInRoleStoredProcedure(roleId, searchTerm, pagination.Page, pagination.PageSize);

            return ExecuteFindUsersStoredProcedure(storedProcedure);
        }

        private async Task<(IEnumerable<TU> users, int totalMatches)> ExecuteFindUsersStoredProcedure<TU>(StoredProcedureBase<TU> storedProcedure)
        {
            // Captured before CreateDbCommand may open the connection, so the finally block closes
            // it only if this method opened it and leaves an already open connection as it was.
            var connWasOpen = Context.Database.GetDbConnection().State == ConnectionState.Open;
            var (conn, cmd) = await CreateDbCommand();

            try
            {
                await using (cmd)
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // For example, a prefix of admin and the procedure FindUsersWithCount give
                    // admin.FindUsersWithCount.
                    cmd.CommandText = $"{_configuration.StoredProcedureSchemaPrefix}.{storedProcedure.StoredProcedureName}";

                    foreach (var item in storedProcedure.@params)
                    {
                        cmd.AddParameter(item.Key, item.Value.DbType, item.Value.Value);
                    }

                    return await ReturnCountAndUsers(storedProcedure, cmd);
                }
            }
            finally
            {
                if (!connWasOpen)
                {
                    await conn.CloseAsync();
                }
            }
        }

        public void DetachUserRole(GalviZaUserRole userRole)
        {
            System.ArgumentNullException.ThrowIfNull(userRole);
            Context.UserRoles.Remove(userRole);
        }

        public void AttachUserRole(GalviZaUserRole userRole)
        {
            System.ArgumentNullException.ThrowIfNull(userRole);
            Context.UserRoles.Add(userRole);
        }

        protected virtual async Task<(DbConnection conn, DbCommand cmd)> CreateDbCommand()
        {
            var connection = Context.Database.GetDbConnection();
            if (connection.State != ConnectionState.Open)
            {
                await connection.OpenAsync();
            }

            return (connection, connection.CreateCommand());
        }

        /// <summary>
        /// Expects two result sets: a row whose first column is the total match count, then the
        /// page of rows that the procedure's mapping strategy converts. For example, a first set
        /// holding 57 and a second with 17 rows return those 17 items and 57; an empty second set
        /// gives an empty list.
        /// </summary>
        protected virtual async Task<(IEnumerable<TU> users, int totalMatches)> ReturnCountAndUsers<TU>(StoredProcedureBase<TU> storedProcedure, DbCommand cmd)
        {
            int totalMatches;
            IEnumerable<TU> users;
            try
            {
                await using DbDataReader reader = await cmd.ExecuteReaderAsync();
                // With no row in the first set, reader[0] throws and the catch rethrows it as a
                // plain Exception with only the message.
                await reader.ReadAsync();
                totalMatches = Convert.ToInt32(reader[0]);

                await reader.NextResultAsync();
                if (reader.HasRows)
                {
                    users = await storedProcedure.mappingStrategy.MapFromResultSet(reader);
                }
                else
                {
                    users = new List<TU>();
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

            return (users, totalMatches);
        }
    }
}
