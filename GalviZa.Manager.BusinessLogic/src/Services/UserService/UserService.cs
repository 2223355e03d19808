/*
 * Manages user accounts on top of a user store and a role store built by a store factory. It
 * creates users after quota, existence and claim checks, reads them back with roles attached, and
 * changes their roles, claims and federated logins. Most read and write methods end in
 * FindAttachRolesAndReturnServiceUser, which maps the store user to a service User with its roles
 * sorted by name. Password and MFA resets post to configured webhooks and throw when the call
 * reports failure. CSV import parses rows, creates valid users through Create without the per-user
 * webhook, sends one bulk registration call and returns a file of rejected rows with their errors.
 */
using GalviZa.Manager.BusinessLogic.Dtos.Webhook;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.Services.CsvService;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Cydetra.CustomIdentity.Exceptions;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.CustomIdentity.Interfaces.Models;
using Cydetra.CustomIdentity.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Services.UserService;

public class UserService : IUserService
{
    private readonly ILookupNormalizer normalizer;
    private readonly ILicenseValidationService licensingService;
    private readonly IUserRegistrationService userRegistrationService;
    /// <summary>
    /// Runs the password-reset and MFA-reset webhooks; its boolean result decides whether a reset
    /// throws.
    /// </summary>
    private readonly IWebhookService webhookTokenService;
    private readonly IWebhookConfigurationService webhookConfigurationService;
    /// <summary>
    /// Built once in the constructor from the store factory, so each UserService instance keeps its
    /// own user store and role store for its lifetime.
    /// </summary>
    private readonly ISSOUserStore userStore;
    private readonly ISSORoleStore roleStore;
    private readonly IClaimTypeService claimTypeService;
    private readonly ICsvService csvService;
    private readonly ILogger<UserService> logger;

    public UserService(
        ISSOStoreFactory storeFactory,
        ILookupNormalizer normalizer,
        ILicenseValidationService licensingService,
        IWebhookConfigurationService webhookConfigurationService,
        IUserRegistrationService userRegistrationService,
        IWebhookService webhookTokenService,
        IClaimTypeService claimTypeService,
        ICsvService csvService,
        ILogger<UserService> logger)
    {
        // The factory is used only below to build the two stores, so it is checked but not kept in
        // a field.
        ArgumentNullException.ThrowIfNull(storeFactory);
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.licensingService = licensingService ?? throw new ArgumentNullException(nameof(licensingService));
        this.userRegistrationService = userRegistrationService ?? throw new ArgumentNullException(nameof(userRegistrationService));
        this.webhookConfigurationService = webhookConfigurationService ?? throw new ArgumentNullException(nameof(webhookConfigurationService));
        this.webhookTokenService = webhookTokenService ?? throw new ArgumentNullException(nameof(webhookTokenService));
        this.claimTypeService = claimTypeService ?? throw new ArgumentNullException(nameof(claimTypeService));
        this.csvService = csvService ?? throw new ArgumentNullException(nameof(csvService));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

        userStore = storeFactory.CreateUserStore();
        roleStore = storeFactory.CreateRoleStore();
    }

    /// <summary>
    /// Checks run in a fixed order before anything is written: quota, existence, required claims,
    /// then claim values. Any failing check throws and no user is created. A null or whitespace
    /// password creates a user without one, which is how the CSV import calls it.
    /// callRegistrationWebhook is false for imports so their confirmations go out in one bulk call.
    /// </summary>
    public async Task<User> Create(User user, string password, bool callRegistrationWebhook = true)
    {
        ArgumentNullException.ThrowIfNull(user);

        // A false result from the quota check stops creation with UserQuotaReachedException before
        // the store is queried.
        if (!await licensingService.IsWithinUserQuota(true))
        {
            throw new UserQuotaReachedException($"User quota reached");
        }

        if (await userStore.DoesUserExist(user.ToBaseSSOUser(normalizer)) == true)
        {
            throw new UserAlreadyExistsException($"User '{user.Username}' already exists");
        }

        await claimTypeService.ValidateRequiredClaims(user.Claims);
        await claimTypeService.ValidateClaims(user.Claims);

        var mappedUser = user.ToBaseSSOUser(normalizer);

        ISSOUser userReturn;

        if (!string.IsNullOrWhiteSpace(password))
        {
            userReturn = await userStore.CreateUserWithPassword(mappedUser, password);
        }
        else
        {
            userReturn = await userStore.CreateUser(mappedUser);
        }

        // The confirmation is sent only when the UserRegistration webhook entry is enabled. It
        // receives mappedUser, built from the input, rather than the user the store returned.
        if (callRegistrationWebhook && (await webhookConfigurationService.GetWebhookConfiguration()).Webhooks[WebhookNames.UserRegistration].Enabled)
        {
            await userRegistrationService.RegistrationConfirmation(mappedUser);
        }

        // The returned User is mapped straight from the store result, with no roles or TOTP flag
        // attached, unlike the Get methods.
        return userReturn.ToService();
    }

    public async Task Delete(User user)
    {
        ArgumentNullException.ThrowIfNull(user);

        // Rebuilds a store user from the service model and passes it on; HardDelete below does the
        // same with the store's separate hard-delete operation.
        await userStore.DeleteUser(user.ToBaseSSOUser(normalizer));
    }

    public async Task HardDelete(User user)
    {
        await userStore.HardDeleteUser(user.ToBaseSSOUser(normalizer));
    }

    /// <summary>
    /// Looks the user up by subject through FindUserById. A missing user becomes
    /// UserNotFoundException rather than a null result, as in GetByUserName.
    /// </summary>
    public async Task<User> GetBySubject(string subject)
    {
        ArgumentNullException.ThrowIfNull(subject);

        var user = await userStore.FindUserById(subject);
        if (user == null)
        {
            throw new UserNotFoundException($"User not found with subject {subject}");
        }

        return await InternalGetUser(user);
    }

    public async Task<User> GetByUserName(string username)
    {
        ArgumentNullException.ThrowIfNull(username);

        var user = await userStore.FindUserByUserName(username);
        if (user == null)
        {
            throw new UserNotFoundException($"User not found with username {username}");
        }

        return await InternalGetUser(user);
    }

    /// <summary>
    /// Shared by the subject and username lookups. Roles are attached first, then the TOTP flag is
    /// read for the same store user. GetDefaultAdministrator skips this step, so its result leaves
    /// TotpEnabled at its default.
    /// </summary>
    private async Task<User> InternalGetUser(ISSOUser dbUser)
    {
        var userToService = await FindAttachRolesAndReturnServiceUser(dbUser);
        userToService.TotpEnabled = await userStore.IsTOTPEnabled(dbUser);
        return userToService;
    }

    public async Task<User> GetDefaultAdministrator()
    {
        // The administrator is found by a fixed email passed through NormalizeEmail before the
        // lookup. When no such user exists the method returns null instead of throwing.
        var dbAdmin = await userStore.FindUserByEmail(normalizer.NormalizeEmail("info@vendor.example"));
        if (dbAdmin != null)
        {
            return await FindAttachRolesAndReturnServiceUser(dbAdmin);
        }
        return null;
    }

    /// <summary>
    /// query is not null-checked and goes to the store as ToMatch unchanged. Users are mapped
    /// without roles. TotalCount comes from the store's TotalUsers, not from the number of mapped
    /// results, and the page is marked as already sorted.
    /// </summary>
    public async Task<PagedResult<User>> Get(Pagination pagination, string query, UserState state, AdvancedFilters advFilters)
    {
        ArgumentNullException.ThrowIfNull(pagination);
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(advFilters);

        var users = await userStore.FindUsers(new UserSearch
        {
            ToMatch = query,
            UserState = state,
            Pagination = pagination,
            AdvancedFilters = advFilters
        });

        var results = users.Results.Select(u =>
        {
            return u.ToService();
        }).ToList();

        return new PagedResult<User>(pagination)
        {
            TotalCount = users.TotalUsers,
            Results = results,
            IsSorted = true
        };
    }

    /// <summary>
    /// Same paging and counting as Get, but the store call also loads roles and claims for the
    /// users it returns.
    /// </summary>
    public async Task<PagedResult<User>> GetWithClaimsAndRoles(Pagination pagination, string query, UserState state, AdvancedFilters advFilters)
    {
        ArgumentNullException.ThrowIfNull(pagination);
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(advFilters);

        var users = await userStore.FindUsersWithRolesAndClaims(new UserSearch
        {
            ToMatch = query,
            UserState = state,
            Pagination = pagination,
            AdvancedFilters = advFilters
        });

        var results = users.Results.Select(u =>
        {
            return u.ToService();
        }).ToList();

        return new PagedResult<User>(pagination)
        {
            TotalCount = users.TotalUsers,
            Results = results,
            IsSorted = true
        };
    }

    /// <summary>
    /// An empty role list is rejected with ArgumentNullException just like a null one. Roles are
    /// reread after the change, so the returned User shows the new role set, while its other fields
    /// are those read before the change.
    /// </summary>
    public async Task<User> AddRoles(User user, IList<string> roles)
    {
        ArgumentNullException.ThrowIfNull(user);
        if (roles == null || !roles.Any()) throw new ArgumentNullException(nameof(roles));

        var dbUser = await userStore.FindUserById(user.Subject);

        await roleStore.AddUserToRoles(user.ToBaseSSOUser(normalizer), roles);

        return await FindAttachRolesAndReturnServiceUser(dbUser);
    }

    /// <summary>
    /// Mirrors AddRoles: removes the given roles through the role store, then rereads roles so the
    /// returned list reflects the removal.
    /// </summary>
    public async Task<User> DeleteRoles(User user, IList<string> roles)
    {
        ArgumentNullException.ThrowIfNull(user);
        if (roles == null || !roles.Any()) throw new ArgumentNullException(nameof(roles));

        var dbUser = await userStore.FindUserById(user.Subject);

        await roleStore.RemoveUserFromRoles(user.ToBaseSSOUser(normalizer), roles);

        return await FindAttachRolesAndReturnServiceUser(dbUser);
    }

    /// <summary>
    /// A claim is a duplicate only when both type and value match. A user holding role=admin may
    /// also get role=editor, but not a second role=admin.
    /// </summary>
    public async Task<User> AddClaim(User user, Claim claim)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(claim);

        var dbUser = await userStore.FindUserById(user.Subject) ?? throw new UserNotFoundException($"User not found with subject {user.Subject}");

        var existingClaim = dbUser.Claims.Any(x => x.ClaimType == claim.Type && x.ClaimValue == claim.Value);
        if (existingClaim)
        {
            throw new DuplicateClaimOnUserException($"User already contains claim with type '{claim.Type}' and value '{claim.Value}'");
        }

        // Validation sees the caller's user.Claims plus the new claim, not the stored claims, so
        // whole-set rules are checked against the model the caller passed in.
        await claimTypeService.ValidateClaims([.. user.Claims, claim]);

        // The claim is added to the stored user's list, and the whole user is saved with
        // UpdateUser.
        dbUser.Claims.Add(claim.ToSSOClaim());
        var updatedUser = await userStore.UpdateUser(dbUser);

        return await FindAttachRolesAndReturnServiceUser(updatedUser);
    }

    public async Task<User> DeleteClaim(User user, Claim claim)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(claim);

        var dbUser = await userStore.FindUserById(user.Subject) ?? throw new UserNotFoundException($"User not found with subject {user.Subject}");
        // Only the first claim with the exact type and value is removed. When none matches,
        // RemoveUserClaimFailureException is thrown and nothing is saved.
        var dbClaim = dbUser.Claims.FirstOrDefault(dbClaim => (dbClaim.ClaimType == claim.Type) && (dbClaim.ClaimValue == claim.Value)) ?? throw new RemoveUserClaimFailureException($"User has no claim with type '{claim.Type}' and value '{claim.Value}'");
        dbUser.Claims.Remove(dbClaim);

        var savedUser = await userStore.UpdateUser(dbUser);
        return await FindAttachRolesAndReturnServiceUser(savedUser);
    }

    /// <summary>
    /// Replaces one claim by removing oldClaim and adding newClaim in the stored list, then saving
    /// once. The duplicate check on newClaim runs first, so editing a claim to its current value
    /// throws DuplicateClaimOnUserException.
    /// </summary>
    public async Task<User> EditClaim(User user, Claim oldClaim, Claim newClaim)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(oldClaim);
        ArgumentNullException.ThrowIfNull(newClaim);

        var storeUser = await userStore.FindUserById(user.Subject) ?? throw new UserNotFoundException($"User not found with subject {user.Subject}");

        var existingClaim = storeUser.Claims.Any(x => x.ClaimType == newClaim.Type && x.ClaimValue == newClaim.Value);
        if (existingClaim)
        {
            throw new DuplicateClaimOnUserException($"User already contains claim with type '{newClaim.Type}' and value '{newClaim.Value}'");
        }

        // Unlike AddClaim, only newClaim is validated, on its own.
        await claimTypeService.ValidateClaims([newClaim]);

        // A stored claim with a null value also matches when oldClaim's value is null or
        // whitespace. For example, a stored (dept, null) claim matches an oldClaim of (dept, "").
        var claimToRemove = storeUser.Claims.FirstOrDefault(claim => claim.ClaimType == oldClaim.Type && (claim.ClaimValue == oldClaim.Value || (claim.ClaimValue == null && string.IsNullOrWhiteSpace(oldClaim.Value))));
        storeUser.Claims.Remove(claimToRemove);

        var claimToAdd = newClaim.ToSSOClaim();
        storeUser.Claims.Add(claimToAdd);

        var userAfterUpdate = await userStore.UpdateUser(storeUser);
        return await FindAttachRolesAndReturnServiceUser(userAfterUpdate);
    }


    /// <summary>
    /// Runs both claim validations on the incoming claims, then overwrites the stored user with one
    /// rebuilt from the model. Unlike Create, it checks neither quota nor existence.
    /// </summary>
    public async Task<User> Update(User user)
    {
        ArgumentNullException.ThrowIfNull(user);
        await claimTypeService.ValidateRequiredClaims(user.Claims);
        await claimTypeService.ValidateClaims(user.Claims);

        var updatedUser = await userStore.UpdateUser(user.ToBaseSSOUser(normalizer));
        return await FindAttachRolesAndReturnServiceUser(updatedUser);
    }

    /// <summary>
    /// The reset is done by the PasswordReset webhook endpoint; this method only posts the user's
    /// email, username and subject there. The URL is read without checking the entry's Enabled
    /// flag.
    /// </summary>
    public async Task ResetPassword(User user)
    {
        var config = await webhookConfigurationService.GetWebhookConfiguration();
        var success = await webhookTokenService.ExecuteWebhook(new SingleUserWebhookDataDto
        {
            EndpointUrl = config.Webhooks[WebhookNames.PasswordReset].Url,
            Email = user.Email,
            UserName = user.Username,
            SubjectId = user.Subject,
            HttpAction = WebhookHTTPType.POST
        });
        // A false return from ExecuteWebhook is the only failure signal handled here and becomes
        // ResetUserPasswordFailureException.
        if (!success)
        {
            throw new ResetUserPasswordFailureException("Error during webhook call");
        }
    }

    /// <summary>
    /// Same flow as ResetPassword, but against the MfaReset webhook URL and throwing
    /// ResetUserMfaFailureException on failure.
    /// </summary>
    public async Task ResetMFA(User user)
    {
        var config = await webhookConfigurationService.GetWebhookConfiguration();
        var success = await webhookTokenService.ExecuteWebhook(new SingleUserWebhookDataDto
        {
            EndpointUrl = config.Webhooks[WebhookNames.MfaReset].Url,
            Email = user.Email,
            UserName = user.Username,
            SubjectId = user.Subject,
            HttpAction = WebhookHTTPType.POST
        });
        if (!success)
        {
            throw new ResetUserMfaFailureException("Error during webhook call");
        }
    }

    public async Task<IList<UserLoginInfo>> GetUserLogins(string subject)
    {
        ArgumentNullException.ThrowIfNull(subject);

        var dbUser = await userStore.FindUserById(subject);
        // The user's federated logins from the store are mapped to ASP.NET Core Identity
        // UserLoginInfo entries.
        return (await userStore.GetFederatedLogins(dbUser)).Select(ssoLogin => ssoLogin.ToService()).ToList();
    }

    public async Task<User> DeleteUserLogin(string subject, string loginProvider, string providerKey)
    {
        ArgumentNullException.ThrowIfNull(subject);
        ArgumentNullException.ThrowIfNull(loginProvider);
        ArgumentNullException.ThrowIfNull(providerKey);

        // The login to remove is identified by the provider name and provider key pair. The store
        // returns the updated user, which is then mapped with its roles.
        var dbUser = await userStore.FindUserById(subject) ?? throw new UserNotFoundException($"User with subject {subject} not found");
        var resultUser = await userStore.RemoveFederatedLogin(dbUser, loginProvider, providerKey);
        return await FindAttachRolesAndReturnServiceUser(resultUser);
    }

    /// <summary>
    /// Lists users with whether each is in roleId, in one role-store query. searchTerm may be null,
    /// since only the other three arguments are checked.
    /// </summary>
    public async Task<PagedResult<LightweightUserIsInRole>> FindFastIsInRole(Pagination pagination, UserState userState, string roleId, string searchTerm)
    {
        ArgumentNullException.ThrowIfNull(pagination);
        ArgumentNullException.ThrowIfNull(userState);
        ArgumentNullException.ThrowIfNull(roleId);

        var allUsers = await roleStore.FindUsersWithRoleStatus(roleId, searchTerm, userState, pagination);

        var response = new PagedResult<LightweightUserIsInRole>(pagination)
        {
            TotalCount = allUsers.TotalUsers,
            Results = allUsers.Results.Select(user =>
            {
                return user.ToLightweightUser();
            }),
            IsSorted = true
        };

        return response;
    }

    public async Task<ImportUsersFromFileResult> ImportFromFile(IFormFile file)
    {
        ArgumentNullException.ThrowIfNull(file);
        var createdUsers = new List<User>();
        // Claim types are loaded once and shared by every row, so all headers are matched against
        // the same list.
        var claimTypes = await claimTypeService.Get(null, null);

        // Runs only for rows that parsed without errors. It creates the user, adds any roles from
        // the row and records the user for the bulk webhook. Exceptions are caught per row by
        // ParseImportFile, so one bad row does not stop the rest.
        var usersToImport = await ParseImportFile(file, claimTypes, async (userToImport) =>
        {
            var createdUser = await CreateImportUser(userToImport);
            if (userToImport.Roles.Count != 0)
            {
                await roleStore.AddUserToRoles(createdUser.ToBaseSSOUser(normalizer), userToImport.Roles);
            }
            createdUsers.Add(createdUser);
        });

        // A file-level error (wrong extension, empty file, missing columns or too many rows) is
        // returned alone; no row was imported in that case.
        if (usersToImport.Error != null)
        {
            return new ImportUsersFromFileResult
            {
                Error = usersToImport.Error
            };
        }

        var response = new ImportUsersFromFileResult
        {
            CreatedUsers = createdUsers
        };

        // The bulk registration is sent only when at least one user was created. Errors it adds to
        // rows are counted in failedUserCount below.
        if (createdUsers.Count > 0)
        {
            await SentBulkUserRegistration(createdUsers, usersToImport);
        }

        // Counts every parsed row with at least one error, whether it was rejected during parsing,
        // failed on creation or was flagged by the bulk webhook step.
        var failedUserCount = usersToImport.UsersToImport.Count(x => x.Errors.Count != 0);

        // FailureFile is set only when some row failed during parsing or creation; otherwise the
        // response carries no failure file.
        if (usersToImport.FailureFile != null)
        {
            logger.LogInformation(1003, "failed to import {USERCOUNT} Users", failedUserCount);
            response.FailedImportsFile = usersToImport.FailureFile;
        }

        return response;
    }

    /// <summary>
    /// A failed bulk webhook is logged and turned into row errors rather than rethrown, so the
    /// users stay created and the import still returns its results.
    /// </summary>
    private async Task SentBulkUserRegistration(List<User> createdUsers, ParsedUserImportFile usersToImport)
    {
        logger.LogInformation(1003, "Successfully imported {0} from CSV", createdUsers.Count);
        if ((await webhookConfigurationService.GetWebhookConfiguration()).Webhooks[WebhookNames.BulkUserRegistration].Enabled)
        {
            try
            {
                await userRegistrationService.RegistrationConfirmation(createdUsers);
            }
            catch (Exception emailException)
            {
                logger.LogError(emailException, "Call to user registration webhook for user");

                // A parsed row is flagged when any created user shares its email or its username.
                // Rows that failed earlier can also be flagged if they repeat a created user's
                // email or username.
                foreach (var userToUpdate in usersToImport.UsersToImport.Where(x => createdUsers.Any(c => c.Email == x.Email || c.Username == x.Username)))
                {
                    userToUpdate.Errors.Add("Could not send registration email");
                }
            }
        }
    }

    /// <summary>
    /// Imports create users with no password and without the single-user registration webhook. The
    /// method is virtual, so a subclass can change how each imported row becomes a user.
    /// </summary>
    protected virtual async Task<User> CreateImportUser(UserToImportResult user)
    {
        return await Create(user.ToUser(), null, false);
    }

    private async Task<User> FindAttachRolesAndReturnServiceUser(ISSOUser storeUser)
    {
        // Roles come from the role store, not from the store user, and are sorted by name so
        // callers get a stable order.
        var roles = await roleStore.FindRolesByUser(storeUser);
        User user = storeUser.ToService();
        user.Roles = roles.Select(x => x.ToService()).OrderBy(x => x.Name).ToList();
        return user;
    }

    /// <summary>
    /// File-level checks each return a ParsedUserImportFile carrying only Error: extension, at
    /// least one data row, non-blank headers, a username or email column, then the row limit. Rows
    /// are then parsed and imported one at a time in file order.
    /// </summary>
    private async Task<ParsedUserImportFile> ParseImportFile(IFormFile file, IList<Entities.Services.ClaimType> claimTypes, Func<UserToImportResult, Task> importAction)
    {
        ArgumentNullException.ThrowIfNull(file);

        // The extension check ignores case, so data.CSV passes but data.txt does not.
        if (Path.GetExtension(file.FileName).ToLowerInvariant() != ".csv")
        {
            return new ParsedUserImportFile
            {
                Error = "File must be a .csv"
            };
        }

        var readLines = await csvService.GetFileLines(file);
        // A file with only a header line counts as empty, since fewer than two lines means no user
        // rows.
        if (readLines == null || readLines.Length <= 1)
        {
            return new ParsedUserImportFile
            {
                Error = "File Cannot be empty"
            };
        }

        // Headers are split on commas and compared exactly, with no trimming or case folding.
        // "username" matches, but "Username" or " email" does not.
        var csvHeaders = readLines[0].Split(",");
        var csvRows = readLines[1..];

        if (csvHeaders.All(string.IsNullOrWhiteSpace))
        {
            return new ParsedUserImportFile
            {
                Error = "File must Contain Claim Types"
            };
        }

        // Either column is enough; the nested check rejects the file only when both are absent.
        if (csvHeaders.All(c => c != "username"))
        {
            if (csvHeaders.All(c => c != "email"))
            {
                return new ParsedUserImportFile
                {
                    Error = $"File must Contain Username or Email column"
                };
            }
        }

        // The limit counts data rows after the header. A file of 10001 lines passes, and one of
        // 10002 lines is rejected.
        if (csvRows.Length > 10000)
        {
            return new ParsedUserImportFile
            {
                Error = $"User upload limit is {10000}, tried to upload {csvRows.Length}"
            };
        }

        var parsedFile = new ParsedUserImportFile();
        CsvFailureFile failureFile = new CsvFailureFile(csvHeaders);

        foreach (var csvRow in csvRows)
        {
            var userToImport = ParseImportCsvRecord(claimTypes, csvHeaders, csvRow);
            parsedFile.UsersToImport.Add(userToImport);
            try
            {
                // Rows with parse errors are recorded in UsersToImport but never passed to
                // importAction.
                if (userToImport.Errors.Count == 0)
                {
                    await importAction(userToImport);
                }
            }
            catch (SSOStoreException ex)
            {
                userToImport.Errors.Add(ex.Message);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error importing user from file");
                userToImport.Errors.Add("Failed to import user");
            }
            if (userToImport.Errors.Count != 0)
            {
                // The failed row is written back as its original text plus one more field of
                // errors joined with '|'. Row "bob,,x" with errors A and B becomes "bob,,x,A|B".
                failureFile.Rows.Add($"{csvRow},{string.Join("|", userToImport.Errors)}");
            }
        }

        // The failure file is built only when at least one row failed, so FailureFile stays null
        // after a fully successful import.
        if (failureFile.Rows.Count != 0)
        {
            parsedFile.FailureFile = await csvService.CreateFileBytes(failureFile.Headers, failureFile.Rows);
        }

        return parsedFile;
    }

    private UserToImportResult ParseImportCsvRecord(IList<Entities.Services.ClaimType> claimTypes, string[] csvHeaders, string csvRecord)
    {
        // Cells are matched to headers by position, so the nth value in a row belongs to the nth
        // header.
        var lineValues = csvRecord.Split(",");
        var response = new UserToImportResult();

        // A column past the end of the row reads as an empty cell.
        string getLineValue(int index) => index < lineValues.Length ? lineValues[index] : string.Empty;

        // Multi-valued cells hold values separated by '|', with surrounding double quotes trimmed.
        // A quoted cell admin|editor gives admin and editor, and a blank cell gives an empty
        // array.
        string[] getLineValues(int index)
        {
            string line = getLineValue(index);
            if (!string.IsNullOrWhiteSpace(line))
            {
                return line.Trim('"').Split("|");
            }
            return [];
        }

        for (var i = 0; i < csvHeaders.Length; i++)
        {
            switch (csvHeaders[i])
            {
                case "username":
                    response.Username = getLineValue(i);
                    break;
                case "email":
                    response.Email = getLineValue(i);
                    break;
                case "given_name":
                    response.FirstName = getLineValue(i);
                    break;
                case "family_name":
                    response.LastName = getLineValue(i);
                    break;
                // Each '|'-separated value is added as a role name, in the order given.
                case "role":
                    var value = getLineValues(i);
                    for (var j = 0; j < value.Length; j++)
                    {
                        var role = value[j];
                        response.Roles.Add(role);
                    }

                    break;
                // Any other header becomes a claim when it exactly matches a known claim type
                // name; otherwise it goes to NonMappedValues. Both store the '|'-split values
                // under the header name.
                default:
                    if (claimTypes.All(x => x.Name != csvHeaders[i]))
                    {
                        response.NonMappedValues[csvHeaders[i]] = getLineValues(i);
                    }
                    else
                    {
                        response.Claims[csvHeaders[i]] = getLineValues(i);
                    }

                    break;
            }
        }

        // A row with an email but no username uses the email as its username.
        if (string.IsNullOrWhiteSpace(response.Username))
        {
            response.Username = response.Email;
        }

        // After the fallback, Username is blank only when Email is too. That marks the row as an
        // error, which keeps it out of the import.
        if (string.IsNullOrWhiteSpace(response.Username) && string.IsNullOrWhiteSpace(response.Email))
        {
            response.Errors.Add("No username or email");
        }

        return response;
    }
}
