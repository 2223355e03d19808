/*
 * Reads a stored procedure result set row by row into LightweightUserIsInRole objects that carry
 * basic user fields plus a role membership flag. Column positions are resolved once from the
 * reader, and each row is then read and appended to the inherited Users collection, which is
 * returned.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
    public class StoredProcedureUserIsInRoleMappingStrategy : StoredProcedureMappingStrategyBase<LightweightUserIsInRole>
    {
        /// <summary>
        /// This column is added to the shared column names from the base class. The result set must
        /// include it, or GetOrdinal throws.
        /// </summary>
        protected const string IsInRoleColumnName = "IsInRole";

        public override async Task<IEnumerable<LightweightUserIsInRole>> MapFromResultSet(DbDataReader reader)
        {
            var idColumn = reader.GetOrdinal(IdColumnName);
            var emailColumn = reader.GetOrdinal(EmailColumnName);
            
            var firstNameColumn = reader.GetOrdinal(FirstNameColumnName);
            var lastNameColumn = reader.GetOrdinal(LastNameColumnName);
            
            var userNameColumn = reader.GetOrdinal(UserNameColumnName);

            var isInRoleColumn = reader.GetOrdinal(IsInRoleColumnName);


            // An empty result set skips the loop and returns Users with no new rows.
            while (await reader.ReadAsync())
            {
                // GetBoolean throws on a database NULL, so IsInRole must be non-null in every row.
                var user = new LightweightUserIsInRole
                {
                    Id = reader.GetStringOrNull(idColumn),
                    Email = reader.GetStringOrNull(emailColumn),
                    FirstName = reader.GetStringOrNull(firstNameColumn),
                    LastName = reader.GetStringOrNull(lastNameColumn),
                    UserName = reader.GetStringOrNull(userNameColumn),
                    IsInRole = reader.GetBoolean(isInRoleColumn)
                };

                Users.Add(user);
            }

            return Users;
        }
    }
}
