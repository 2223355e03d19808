/*
 * Maps every column of a full user row from a stored procedure result set onto GalviZaUser
 * objects, including security fields such as the password hash, the stamps and the lockout data.
 * All 21 column ordinals are resolved by name up front. The Users list is then replaced, and each
 * row is read into a new user that is appended to it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using GalviZa.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
    public class StoredProcedureUserMappingStrategy : StoredProcedureMappingStrategyBase<GalviZaUser>
    {
        public override async Task<IEnumerable<GalviZaUser>> MapFromResultSet(DbDataReader reader)
        {
            // GetOrdinal throws when a name is absent, so the procedure must return each of these
            // 21 columns. Resolving the positions once keeps the per-row reads down to lookups by
            // index.
            var idColumn = reader.GetOrdinal(IdColumnName);
            var concurrencyStampColumn = reader.GetOrdinal(ConcurrencyStampColumnName);
            var accessFailedCountColumn = reader.GetOrdinal(AccessFailedCountColumnName);
            var emailColumn = reader.GetOrdinal(EmailColumnName);
            var emailConfirmedColumn = reader.GetOrdinal(EmailConfirmedColumnName);
            var firstNameColumn = reader.GetOrdinal(FirstNameColumnName);
            var lastNameColumn = reader.GetOrdinal(LastNameColumnName);
            var isBlockedColumn = reader.GetOrdinal(IsBlockedColumnName);
            var isDeletedColumn = reader.GetOrdinal(IsDeletedColumnName);
            var lockoutEnabledColumn = reader.GetOrdinal(LockoutEnabledColumnName);
            var lockoutEndColumn = reader.GetOrdinal(LockoutEndColumnName);
            var normalizedEmailColumn = reader.GetOrdinal(NormalizedEmailColumnName);
            var normalizedFirstNameColumn = reader.GetOrdinal(NormalizedFirstNameColumnName);
            var normalizedLastNameColumn = reader.GetOrdinal(NormalizedLastNameColumnName);
            var normalizedUserNameColumn = reader.GetOrdinal(NormalizedUserNameColumnName);
            var passwordHashColumn = reader.GetOrdinal(PasswordHashColumnName);
            var phoneNumberColumn = reader.GetOrdinal(PhoneNumberColumnName);
            var phoneNumberConfirmedColumn = reader.GetOrdinal(PhoneNumberConfirmedColumnName);
            var securityStampColumn = reader.GetOrdinal(SecurityStampColumnName);
            var twoFactorEnabledColumn = reader.GetOrdinal(TwoFactorEnabledColumnName);
            var userNameColumn = reader.GetOrdinal(UserNameColumnName);

            // A new list per call keeps rows from an earlier call on the same instance out of this
            // result.
            Users = new List<GalviZaUser>();

            // An empty result set skips the loop and returns the new empty list.
            while (await reader.ReadAsync())
            {
                // GetInt32 and GetBoolean throw on a database NULL, so AccessFailedCount and the
                // six boolean columns must be non-null. Strings are read through GetStringOrNull
                // and LockoutEnd through GetValueOrNull.
                var user = new GalviZaUser
                {
                    Id = reader.GetStringOrNull(idColumn),
                    ConcurrencyStamp = reader.GetStringOrNull(concurrencyStampColumn),
                    AccessFailedCount = reader.GetInt32(accessFailedCountColumn),
                    Email = reader.GetStringOrNull(emailColumn),
                    EmailConfirmed = reader.GetBoolean(emailConfirmedColumn),
                    FirstName = reader.GetStringOrNull(firstNameColumn),
                    LastName = reader.GetStringOrNull(lastNameColumn),
                    IsBlocked = reader.GetBoolean(isBlockedColumn),
                    IsDeleted = reader.GetBoolean(isDeletedColumn),
                    LockoutEnabled = reader.GetBoolean(lockoutEnabledColumn),
                    LockoutEnd = reader.GetValueOrNull<DateTimeOffset>(lockoutEndColumn),
                    NormalizedEmail = reader.GetStringOrNull(normalizedEmailColumn),
                    NormalizedUserName = reader.GetStringOrNull(normalizedUserNameColumn),
                    NormalizedFirstName = reader.GetStringOrNull(normalizedFirstNameColumn),
                    NormalizedLastName = reader.GetStringOrNull(normalizedLastNameColumn),
                    PasswordHash = reader.GetStringOrNull(passwordHashColumn),
                    PhoneNumber = reader.GetStringOrNull(phoneNumberColumn),
                    PhoneNumberConfirmed = reader.GetBoolean(phoneNumberConfirmedColumn),
                    SecurityStamp = reader.GetStringOrNull(securityStampColumn),
                    TwoFactorEnabled = reader.GetBoolean(twoFactorEnabledColumn),
                    UserName = reader.GetStringOrNull(userNameColumn)
                };

                Users.Add(user);
            }

            // The caller receives the same list that Users holds, not a copy.
            return Users;
        }
    }
}
