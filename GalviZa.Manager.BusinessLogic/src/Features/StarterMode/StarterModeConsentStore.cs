/*
 * Keeps the starter-mode consent as JSON under one fixed configuration key. CreateConsent needs an
 * HTTP user holding the exact administrator role claim and a sub claim that names an existing,
 * active user, then saves that user's details with the current UTC time. GetValidConsent returns
 * the stored record only while that user still passes the same check, and returns null otherwise.
 */
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.BusinessLogic.Repository;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using Microsoft.AspNetCore.Http;
using Cydetra.CustomIdentity.Exceptions;
using Cydetra.CustomIdentity.Interfaces;
using System.Text.Json;

namespace GalviZa.Manager.BusinessLogic.Features.StarterMode;
public class StarterModeConsentStore : IStarterModeConsentStore
{
    /// <summary>
    /// Reads, writes and deletes all use this key.
    /// </summary>
    private static string StarterModeKey = "starterModeConsent";

    private readonly IAdminUIConfigurationRepository configurationRepository;
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly ISSOUserStore userStore;
    private readonly TimeProvider timeProvider;

    /// <summary>
    /// Consent is kept in the configuration database, so it can be created and deleted.
    /// </summary>
    public bool IsReadOnly => false;


    public StarterModeConsentStore(
        IAdminUIConfigurationRepository configurationRepository,
        IHttpContextAccessor httpContextAccessor,
        ISSOStoreFactory storeFactory,
        TimeProvider timeProvider)
    {
        ArgumentNullException.ThrowIfNull(storeFactory);
        this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        // The user store is created once here and reused for every user check.
        userStore = storeFactory.CreateUserStore();
    }

    public async Task<StarterModeConsentModel> GetValidConsent()
    {
        var consentEntry = await this.configurationRepository.GetValue(key: StarterModeKey);
        // A missing entry or a blank value means no consent is stored.
        if (consentEntry is null || string.IsNullOrWhiteSpace(consentEntry.Value))
        {
            return null;
        }

        var starterModeConsent = JsonSerializer.Deserialize<StarterModeConsentModel>(consentEntry.Value, Constants.JsonOptions.DeSerializerOptions);

        try
        {
            // Any failure inside this block, such as an unknown, deleted or blocked user, becomes
            // null rather than an exception, so the consent stops counting once its user does.
            await CheckUserExistsOrThrowError(starterModeConsent.Id);
        }
        catch (Exception)
        {
            return null;
        }

        return starterModeConsent;
    }

    public async Task CreateConsent()
    {
        // This is null when there is no current HTTP context, and that case is rejected together
        // with an empty claim list.
        var claims = this.httpContextAccessor.HttpContext?.User.Claims.ToList();

        if (claims is null || !claims.Any())
        {
            throw new UserClaimsNullException();
        }

        if (claims.FirstOrDefault(claim => claim.Type == "role" && claim.Value == "AdminUI Administrator") is null)
        {
            throw new NonAdminUserException();
        }

        // A missing sub claim gives null, which the user check rejects with ArgumentNullException.
        var userId = claims.FirstOrDefault(claim => claim.Type == "sub")?.Value;

        var user = await CheckUserExistsOrThrowError(userId);

        var consentModel = new StarterModeConsentModel
        {
            Id = userId,
            UserName = user.UserName,
            FirstName = user.FirstName,
            LastName = user.LastName,
            Email = user.Email,
            DateOfConsent = this.timeProvider.GetUtcNow().DateTime,
        };

        var serializedValue = JsonSerializer.Serialize(
            value: consentModel,
            options: Constants.JsonOptions.SerializerOptions);

        await this.configurationRepository.SetValue(
            key: StarterModeKey,
            value: serializedValue);
    }

    public async Task DeleteConsent()
    {
        await this.configurationRepository.DeleteEntry(StarterModeKey);
    }

    /// <summary>
    /// Throws for a blank id, for a user not found or whose Id differs, or for one marked deleted
    /// and then blocked, in that order, so a user who is both deleted and blocked reports deleted.
    /// </summary>
    private async Task<ISSOUser> CheckUserExistsOrThrowError(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        var user = await this.userStore.FindUserById(id);
        if (user is null || user.Id != id)
        {
            throw new UserNotFoundException();
        }

        if (user.IsDeleted)
        {
            throw new UserIsMarkedAsDeletedException();
        }

        if (user.IsBlocked)
        {
            throw new UserIsMarkedAsBlockedException();
        }

        return user;
    }
}
