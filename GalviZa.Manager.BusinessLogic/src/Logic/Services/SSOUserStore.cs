/*
 * Manages stored user accounts for single sign-on: it creates, updates, deletes, looks up, counts
 * and searches users, and handles their federated logins. Most public methods open their own unit
 * of work from the factory, act through its UserManager, commit only after a successful result and
 * dispose the unit of work in a finally block, so a thrown exception leaves nothing committed.
 * Methods that write data then re-read the user through FindUserById or FindUserByUserName, which
 * open a second, separate unit of work. On both create and update, incoming claims of type
 * email_verified, phone_number and phone_number_verified become user fields and are stripped from
 * the claim list before storage.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Cydetra.CustomIdentity.Exceptions;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.CustomIdentity.Interfaces.Models;
using Cydetra.CustomIdentity.Models;
using Claim = System.Security.Claims.Claim;
using GalviZaClaim = GalviZa.Identity.GalviZaClaim;
using GalviZaUser = GalviZa.Identity.GalviZaUser;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    /// <inheritdoc/>
    public class SSOUserStore : ISSOUserStore
    {
        /// <summary>
        /// Factory for the units of work; each call to Create gives a fresh one, which the calling
        /// method owns and disposes.
        /// </summary>
        private readonly IIdentityUnitOfWorkFactory identityUnitOfWorkFactory;
        /// <summary>
        /// Normaliser used for the Normalized* columns, for search text and for matching the
        /// special claim types.
        /// </summary>
        private readonly ILookupNormalizer normaliser;
        /// <summary>
        /// Supplies the query objects that FindUsers and FindUsersWithRolesAndClaims use to read
        /// users.
        /// </summary>
        private readonly IUserQueryFactory userQueryFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="SSOUserStore"/> class.
        /// </summary>
        /// <param name="factory">Identity unit of work factory.</param>
        /// <param name="normaliser">Normaliser for names and keys.</param>
        /// <param name="userQueryFactory">UserQueryFactory.</param>
        public SSOUserStore(IIdentityUnitOfWorkFactory factory, ILookupNormalizer normaliser, IUserQueryFactory userQueryFactory)
        {
            // All three dependencies are checked before any field is set, so a half-built store is
            // never produced.
            ArgumentNullException.ThrowIfNull(userQueryFactory);
            ArgumentNullException.ThrowIfNull(factory);
            ArgumentNullException.ThrowIfNull(normaliser);

            this.identityUnitOfWorkFactory = factory;
            this.normaliser = normaliser;
            this.userQueryFactory = userQueryFactory;
        }

        /// <inheritdoc />
        public virtual async Task<ISSOUser> CreateUser(ISSOUser user)
        {
            ArgumentNullException.ThrowIfNull(user);

            // The unit of work is created outside the try, so the finally block disposes it on
            // every path, including when mapping or creation throws.
            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                // Mapping moves the special claims into fields before CreateAsync, so those claims
                // are never stored as claim rows.
                GalviZaUser userToCreate = this.MapUserForCreation(user);
                IdentityResult result = await uow.UserManager.CreateAsync(userToCreate);

                if (!result.Succeeded)
                {
                    // Identity errors are flattened into the exception text, and Commit is
                    // skipped, so the failed user is not persisted.
                    throw new UserCreationFailureException(result.Errors.ConvertToString());
                }

                await uow.Commit();

                // The created user is read back by the incoming user name in a new unit of work,
                // so the caller gets stored values such as generated keys. If the row is not
                // found, FindUserByUserName throws instead of returning null.
                ISSOUser? createdUser = await this.FindUserByUserName(user.UserName);

                return createdUser;
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc />
        public virtual async Task<ISSOUser> CreateUserWithPassword(ISSOUser user, string password)
        {
            ArgumentNullException.ThrowIfNull(user);
            ArgumentNullException.ThrowIfNull(password);

            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                GalviZaUser userToCreate = this.MapUserForCreation(user);
                // Same flow as CreateUser, but the password is handed to CreateAsync, so the
                // result can also fail on password rules.
                IdentityResult result = await uow.UserManager.CreateAsync(userToCreate, password);

                if (!result.Succeeded)
                {
                    throw new UserCreationFailureException(result.Errors.ConvertToString());
                }

                await uow.Commit();

                ISSOUser? createdUser = await this.FindUserByUserName(user.UserName);

                return createdUser;
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc />
        public async Task<bool> DoesUserExist(ISSOUser user)
        {
            ArgumentNullException.ThrowIfNull(user);

            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                // A lookup by user name only; Id and the other fields of the argument are not
                // used.
                GalviZaUser? existingUser = await uow.UserManager.FindByNameAsync(user.UserName);

                return existingUser != null;
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc />
        public virtual async Task<ISSOUser> UpdateUser(ISSOUser user)
        {
            ArgumentNullException.ThrowIfNull(user);

            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                // The user is loaded by Id, not by name, so a rename can be detected by comparing
                // the stored name with the incoming one.
                GalviZaUser? existingUser = await uow.UserManager.FindByIdAsync(user.Id);

                if (existingUser == null)
                {
                    throw new UserNotFoundException($"User '{user.Id}' does not exist.");
                }

                // The stamp read here is put back just before UpdateAsync, so whatever the claim
                // and field steps in between set on it does not reach the final update.
                string initialConcurrencyStamp = existingUser.ConcurrencyStamp;

                // The && short-circuits, so the extra lookup runs only when the name differs by
                // exact comparison. DoesUserExist searches by the new name in its own unit of
                // work.
                bool doesNewUsernameAlreadyExist = existingUser.UserName != user.UserName && await this.DoesUserExist(user);

                if (doesNewUsernameAlreadyExist)
                {
                    throw new UserAlreadyExistsException($"Username '{user.UserName}' is already taken.");
                }

                existingUser.UserName = user.UserName;
                // Each raw value is paired with its normalised copy, so lookups that work on the
                // normalised columns see the new values.
                existingUser.NormalizedUserName = this.normaliser.NormalizeName(user.UserName);

                existingUser.Email = user.Email;
                existingUser.NormalizedEmail = this.normaliser.NormalizeName(user.Email);

                existingUser.FirstName = user.FirstName;
                existingUser.NormalizedFirstName = this.normaliser.NormalizeName(user.FirstName);

                existingUser.LastName = user.LastName;
                existingUser.NormalizedLastName = this.normaliser.NormalizeName(user.LastName);

                existingUser.LockoutEnd = user.LockoutEnd;
                existingUser.LockoutEnabled = user.LockoutEnabled;
                existingUser.IsBlocked = user.IsBlocked;
                existingUser.IsDeleted = user.IsDeleted;

                existingUser.TwoFactorEnabled = user.TwoFactorEnabled;

                // The merge keeps stored claims that still match by type and value (keeping their
                // Id) and marks the others with Id 0.
                IList<GalviZaClaim> updatedClaims = MergeExistingAndUpdatedClaims(existingUser.Claims, user.Claims);

                // Stripping runs on the merged list before the add and remove lists are computed.
                // A stored special claim matched in the merge is therefore absent from
                // updatedClaims and lands in claimsToRemove below.
                this.SetAndStripEmailConfirmed(existingUser, updatedClaims);
                this.SetAndStripPhoneNumber(existingUser, updatedClaims);
                this.SetAndStripPhoneNumberConfirmed(existingUser, updatedClaims);

                // Id 0 marks claims with no stored match; only these are added. Example: stored
                // claims 5 (role=admin) and 7 (email_verified=true), incoming role=admin,
                // role=editor, email_verified=false. The merge keeps 5 and creates two Id 0
                // claims; stripping sets EmailConfirmed to false and drops email_verified=false,
                // so only role=editor is added here.
                List<Claim> mappedClaims = updatedClaims.Where(updateClaim => updateClaim.Id == 0).Select(claim => claim.ToClaim()).ToList();
                // Any stored claim whose Id is absent from the merged list is dropped; in the
                // example above this is claim 7, since its value changed and it had no match.
                List<GalviZaClaim> claimsToRemove = existingUser.Claims.Where(x => updatedClaims.All(y => y.Id != x.Id)).ToList();

                await uow.UserManager.AddClaimsAsync(existingUser, mappedClaims);

                // Removal goes through the navigation collection and becomes part of the
                // UpdateAsync and Commit below, rather than a separate call.
                foreach (GalviZaClaim claim in claimsToRemove)
                {
                    existingUser.Claims.Remove(claim);
                }

                existingUser.ConcurrencyStamp = initialConcurrencyStamp;

                IdentityResult result = await uow.UserManager.UpdateAsync(existingUser);

                if (!result.Succeeded)
                {
                    throw new UserUpdateFailureException(result.Errors.ConvertToString());
                }

                await uow.Commit();

                // The result is re-read by Id after Commit, so it shows the stored claims and
                // fields, not the in-memory entity.
                ISSOUser? updatedUser = await this.FindUserById(user.Id);

                return updatedUser;
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc />
        public virtual async Task DeleteUser(ISSOUser user)
        {
            ArgumentNullException.ThrowIfNull(user);

            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                // The user is first looked up by Id so a missing user raises UserNotFoundException
                // rather than a result from DeleteAsync.
                GalviZaUser? userToDelete = await uow.UserManager.FindByIdAsync(user.Id);
                if (userToDelete == null)
                {
                    throw new UserNotFoundException($"User not found with subject {user.Id}");
                }

                IdentityResult result = await uow.UserManager.DeleteAsync(userToDelete);

                if (!result.Succeeded)
                {
                    throw new UserDeletionFailureException(result.Errors.ConvertToString());
                }

                await uow.Commit();
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc/>
        public virtual async Task HardDeleteUser(ISSOUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                GalviZaUser? userToDelete = await uow.UserManager.FindByIdAsync(user.Id);
                if (userToDelete == null)
                {
                    throw new UserNotFoundException($"User not found with subject {user.Id}");
                }

                // HardDeleteAsync is a member of the unit of work's UserManager; its failure
                // message joins the error descriptions with commas instead of using
                // ConvertToString.
                IdentityResult result = await uow.UserManager.HardDeleteAsync(userToDelete);

                if (!result.Succeeded)
                {
                    throw new UserHardDeletionFailureException(string.Join(',', result.Errors.Select(error => error.Description)));
                }

                await uow.Commit();
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc />
        public virtual async Task<ISSOUser?> FindUserById(string userId)
        {
            // Null, empty and whitespace-only ids are rejected before any unit of work is opened.
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new ArgumentException($"Value cannot be null or whitespace.", nameof(userId));
            }

            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                // Despite the nullable return type, a missing user throws UserNotFoundException,
                // so callers that get a value always get a user.
                GalviZaUser? user = await uow.UserManager.FindByIdAsync(userId);
                if (user == null)
                {
                    throw new UserNotFoundException($"User not found with subject {userId}");
                }

                return user.ToSSOUser();
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc />
        public virtual async Task<ISSOUser?> FindUserByUserName(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new ArgumentException($"Value cannot be null or whitespace.", nameof(userName));
            }

            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                // Same contract as FindUserById, but the lookup is by user name.
                GalviZaUser? user = await uow.UserManager.FindByNameAsync(userName);
                if (user == null)
                {
                    throw new UserNotFoundException($"User not found with username {userName}");
                }

                return user.ToSSOUser();
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc/>
        public async Task<bool> IsTOTPEnabled(ISSOUser user)
        {
            ArgumentNullException.ThrowIfNull(user);

            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();

            try
            {
                // The user is mapped to an entity without being loaded first. A null or empty key
                // means false; any stored key means true.
                string? key = await uow.UserManager.GetAuthenticatorKeyAsync(user.ToGalviZaUser());

                return !string.IsNullOrEmpty(key);
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc />
        public virtual async Task<ISSOUser> FindUserByEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                throw new ArgumentException($"Value cannot be null or whitespace.", nameof(email));
            }

            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                // Same contract as FindUserById, but the lookup is by email and the return type is
                // not nullable.
                GalviZaUser? user = await uow.UserManager.FindByEmailAsync(email);
                if (user == null)
                {
                    throw new UserNotFoundException($"User not found with email {email}");
                }

                return user.ToSSOUser();
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc/>
        public virtual async Task<int> GetUsersCount()
        {
            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                // Counts every row in Users; no state filter is applied here.
                int totalUsers = await uow.UserManager.Users.CountAsync();

                return totalUsers;
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc />
        public virtual async Task<FindUsersResult> FindUsers(UserSearch filters)
        {
            ArgumentNullException.ThrowIfNull(filters);

            // An empty or null match text selects the plain paginated list query; any text selects
            // a matching query. IncludeClaims is passed through so the factory can pick a query
            // that loads claims.
            bool usePaginatedListMethod = string.IsNullOrEmpty(filters.ToMatch);

            IUserQuery userQuery = this.userQueryFactory.GetUserCreate(usePaginatedListMethod, filters.AdvancedFilters.IncludeClaims);

            // The match text is normalised so it can be compared against the Normalized* columns.
            string? normalisedToMatch = this.normaliser.NormalizeName(filters.ToMatch);

            (IEnumerable<GalviZaUser> users, int totalUsers) = await userQuery.GetUsers(normalisedToMatch, filters.UserState, filters.Pagination as Pagination, filters.AdvancedFilters);

            // Select is lazy, so each user is converted to ISSOUser only when the result is
            // enumerated.
            IEnumerable<ISSOUser> foundUsers = users.Select(user => user.ToSSOUser());

            return new FindUsersResult(foundUsers, totalUsers);
        }

        /// <inheritdoc />
        public virtual async Task<FindUsersWithRoleCollectionResult> FindUsersWithRolesAndClaims(UserSearch filters)
        {
            ArgumentNullException.ThrowIfNull(filters);

            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                // The roles-and-claims query is needed because the mapping below reads user.Roles
                // and each role's Role.
                IUserQuery queryHandler = this.userQueryFactory.GetUserWithRolesAndClaimsCreate();
                (IEnumerable<GalviZaUser> users, int totalUsers) = await queryHandler.GetUsers(this.normaliser.NormalizeName(filters.ToMatch), filters.UserState, filters.Pagination as Pagination, filters.AdvancedFilters);

                // Each user is paired with its roles converted to SSO roles; this also runs
                // lazily, when the result is enumerated.
                IEnumerable<UserWithRoleCollection> foundUsers = users.Select((user) => new UserWithRoleCollection(user.ToSSOUser(), user.Roles.Select((role) => role.Role.ToSSORole())));

                return new FindUsersWithRoleCollectionResult(foundUsers, totalUsers);
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc />
        public virtual async Task<ISSOUser> RemoveFederatedLogin(ISSOUser user, string loginProvider, string providerKey)
        {
            ArgumentNullException.ThrowIfNull(user);
            ArgumentNullException.ThrowIfNull(loginProvider);
            ArgumentNullException.ThrowIfNull(providerKey);

            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                // GetUsersById takes a list of ids; a single-item array is passed and the first
                // match is used below.
                IEnumerable<GalviZaUser> idxUser = await uow.UserManager.GetUsersById(new[] { user.Id });

                IdentityResult result = await uow.UserManager.RemoveLoginAsync(idxUser.FirstOrDefault(), loginProvider, providerKey);

                if (!result.Succeeded)
                {
                    throw new RemoveUserLoginFailureException(result.Errors.ConvertToString());
                }

                // After Commit the user is re-read so the returned value no longer lists the
                // removed login.
                await uow.Commit();
                ISSOUser? updatedUser = await this.FindUserById(user.Id);

                return updatedUser;
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <inheritdoc />
        public virtual async Task<IList<ISSOUserLoginInfo>> GetFederatedLogins(ISSOUser user)
        {
            ArgumentNullException.ThrowIfNull(user);

            IIdentityUnitOfWork uow = this.identityUnitOfWorkFactory.Create();
            try
            {
                // The argument is mapped to an entity and passed to GetLoginsAsync without being
                // loaded first.
                IList<UserLoginInfo> logins = await uow.UserManager.GetLoginsAsync(user.ToGalviZaUser());

                // Each Identity login info is converted to the SSO form and collected into a new
                // list.
                IList<ISSOUserLoginInfo> userLogins = logins.Select((userLogin) => userLogin.ToSSoUserLoginInfo()).ToList();

                return userLogins;
            }
            finally
            {
                uow?.Dispose();
            }
        }

        /// <summary>
        /// Builds the claim list the user should end up with. Each incoming claim is paired with at
        /// most one existing claim that has the same type and value, and that match is then removed
        /// from the pool. Two identical incoming claims can therefore keep two identical stored
        /// rows, not collapse onto one. An incoming claim with no match is copied with Id 0.
        /// Callers treat Id 0 as "new", so such a claim is added.
        /// </summary>
        private static IList<GalviZaClaim> MergeExistingAndUpdatedClaims(IEnumerable<GalviZaClaim> existing, IEnumerable<ISSOClaim> updated)
        {
            // Matched stored claims are moved out of this working copy, so each stored claim can
            // pair with at most one incoming claim. The caller's sequence is left unchanged.
            IList<GalviZaClaim> mergedClaims = new List<GalviZaClaim>();
            IList<GalviZaClaim> unprocessedExistingClaims = new List<GalviZaClaim>(existing);

            foreach (ISSOClaim updatedClaim in updated)
            {
                // Matching is exact on type and value, and the first remaining stored claim wins
                // when several are equal.
                GalviZaClaim? matchingExistingClaim = unprocessedExistingClaims.FirstOrDefault((x) => x.ClaimType == updatedClaim.ClaimType && x.ClaimValue == updatedClaim.ClaimValue);

                if (matchingExistingClaim == null)
                {
                    mergedClaims.Add(new GalviZaClaim()
                    {
                        Id = 0,
                        ClaimType = updatedClaim.ClaimType,
                        ClaimValue = updatedClaim.ClaimValue,
                    });
                }
                else
                {
                    mergedClaims.Add(matchingExistingClaim);
                    unprocessedExistingClaims.Remove(matchingExistingClaim);
                }
            }

            // ToList returns a fresh list, and the SetAndStrip methods then remove items from it.
            return mergedClaims.ToList();
        }

        /// <summary>
        /// Turns the first claim whose normalised type equals normalised email_verified into
        /// EmailConfirmed and removes it from the collection. Any later claim of that type stays. A
        /// null collection is ignored.
        /// </summary>
        private void SetAndStripEmailConfirmed(GalviZaUser user, ICollection<GalviZaClaim>? claims)
        {
            if (claims == null)
            {
                return;
            }

            GalviZaClaim? emailConfirmClaim = claims.FirstOrDefault(idxClaim => this.normaliser.NormalizeName(idxClaim.ClaimType) == this.normaliser.NormalizeName("email_verified"));

            if (emailConfirmClaim != null)
            {
                bool emailConfirmed;
                // bool.TryParse accepts "true" or "false" in any case, with surrounding
                // whitespace. Example: "TRUE" sets true; "yes" fails, leaves EmailConfirmed as it
                // was, and the claim is still removed.
                if (bool.TryParse(emailConfirmClaim.ClaimValue, out emailConfirmed))
                {
                    user.EmailConfirmed = emailConfirmed;
                    claims.Remove(emailConfirmClaim);
                }
                else
                {
                    claims.Remove(emailConfirmClaim);
                }
            }
        }

        /// <summary>
        /// Copies the first phone_number claim's value verbatim into PhoneNumber, even when empty,
        /// then removes that claim.
        /// </summary>
        private void SetAndStripPhoneNumber(GalviZaUser user, ICollection<GalviZaClaim>? claims)
        {
            if (claims == null)
            {
                return;
            }

            GalviZaClaim? phoneClaim = claims.FirstOrDefault(idxClaim => this.normaliser.NormalizeName(idxClaim.ClaimType) == this.normaliser.NormalizeName("phone_number"));

            if (phoneClaim != null)
            {
                user.PhoneNumber = phoneClaim.ClaimValue;
                claims.Remove(phoneClaim);
            }
        }

        /// <summary>
        /// Same parse-and-remove rule as SetAndStripEmailConfirmed, applied to
        /// phone_number_verified and PhoneNumberConfirmed.
        /// </summary>
        private void SetAndStripPhoneNumberConfirmed(GalviZaUser user, ICollection<GalviZaClaim>? claims)
        {
            if (claims == null)
            {
                return;
            }

            GalviZaClaim? phoneConfirmationClaim = claims.FirstOrDefault(idxClaim => this.normaliser.NormalizeName(idxClaim.ClaimType) == this.normaliser.NormalizeName("phone_number_verified"));
            if (phoneConfirmationClaim != null)
            {
                bool phoneConfirmed;
                if (bool.TryParse(phoneConfirmationClaim.ClaimValue, out phoneConfirmed))
                {
                    user.PhoneNumberConfirmed = phoneConfirmed;
                    claims.Remove(phoneConfirmationClaim);
                }
                else
                {
                    claims.Remove(phoneConfirmationClaim);
                }
            }
        }

        /// <summary>
        /// Claims are attached and the three special claims are then stripped, so that a new user
        /// stores them as profile fields rather than as claims. ToGalviZaClaims receives
        /// user.Id so that each claim is linked to that user.
        /// </summary>
        private GalviZaUser MapUserForCreation(ISSOUser user)
        {
            // The user is mapped without claims first so the claims can be added through the
            // entity's own collection, where the strip methods can reach them.
            GalviZaUser mappedUser = user.ToGalviZaUserWithoutClaims(this.normaliser);

            foreach (GalviZaClaim claim in user.Claims.ToGalviZaClaims(user.Id))
            {
                mappedUser.Claims.Add(claim);
            }

            // The strip methods run in this order; each removes only its own claim type, so the
            // order does not change the result.
            this.SetAndStripEmailConfirmed(mappedUser, mappedUser.Claims);
            this.SetAndStripPhoneNumber(mappedUser, mappedUser.Claims);
            this.SetAndStripPhoneNumberConfirmed(mappedUser, mappedUser.Claims);

            return mappedUser;
        }
    }
}
