/*
 * Maps a narrow stored procedure result set of id, email, first and last name, and user name onto
 * GalviZaUser objects. Each row is appended to the inherited Users collection, which is then
 * returned.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using GalviZa.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
    public class StoredProcedureUserRoleMappingStrategy : StoredProcedureMappingStrategyBase<GalviZaUser>
    {
        public override async Task<IEnumerable<GalviZaUser>> MapFromResultSet(DbDataReader reader)
        {

            var idColumn = reader.GetOrdinal(IdColumnName);
            var emailColumn = reader.GetOrdinal(EmailColumnName);
            
            var firstNameColumn = reader.GetOrdinal(FirstNameColumnName);
            var lastNameColumn = reader.GetOrdinal(LastNameColumnName);
            
            var userNameColumn = reader.GetOrdinal(UserNameColumnName);


            while (await reader.ReadAsync())
            {
                // Only these five properties are set. Every other GalviZaUser property keeps the
                // value it gets at construction, so these users carry no security or lockout data.
                var user = new GalviZaUser
                {
                    Id = reader.GetStringOrNull(idColumn),
                    Email = reader.GetStringOrNull(emailColumn),
                    FirstName = reader.GetStringOrNull(firstNameColumn),
                    LastName = reader.GetStringOrNull(lastNameColumn),
                    UserName = reader.GetStringOrNull(userNameColumn),
                };

                // Users is not replaced before the loop, so rows are added to whatever list the
                // base class holds.
                Users.Add(user);
            }

            return Users;
        }
    }
}
