// Stand-in for the identity server host's services, stores and their data types that the SAML plug-ins call (Duende IdentityServer, and IdentityServer4 4.x where built with IS4); the host that loads a plug-in hands in their implementations.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;
#if IS4
using IdentityServer4.Events;
using IdentityServer4.Models;
using IdentityServer4.Validation;
#else
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Validation;
#endif
using Microsoft.IdentityModel.Tokens;

#if IS4
namespace IdentityServer4.Models
#else
namespace Duende.IdentityServer.Models
#endif
{
    /// <summary>A message kept in a message store, with the time it was made.</summary>
    public class Message<TModel>
    {
        public Message(TModel data, DateTime now)
        {
            Data = data;
            Created = now;
        }

        public TModel Data { get; set; }
        public DateTime Created { get; set; }
    }

    public class ErrorMessage
    {
        public string Error { get; set; }
        public string ErrorDescription { get; set; }
        public string RequestId { get; set; }
    }

    /// <summary>What a sign-out needs to know after the request that started it is gone.</summary>
    public class LogoutMessage
    {
        public LogoutMessage()
        {
        }

        public LogoutMessage(ValidatedEndSessionRequest request)
        {
            if (request != null)
            {
                ClientId = request.Client?.ClientId;
                SubjectId = request.Subject?.FindFirst("sub")?.Value;
                SessionId = request.SessionId;
                ClientIds = request.ClientIds;
            }
        }

        public string ClientId { get; set; }
        public string SubjectId { get; set; }
        public string SessionId { get; set; }
        public IEnumerable<string> ClientIds { get; set; }
    }

    public class LogoutRequest
    {
        public string ClientId { get; set; }
        public string SubjectId { get; set; }
        public string SessionId { get; set; }
        public IEnumerable<string> ClientIds { get; set; }
    }

    public class LogoutNotificationContext
    {
        public string SubjectId { get; set; }
        public string SessionId { get; set; }
        public IEnumerable<string> ClientIds { get; set; }
    }

    /// <summary>Asks the profile service whether the user may still sign in; active unless it says no.</summary>
    public class IsActiveContext
    {
        public IsActiveContext(ClaimsPrincipal subject, Client client, string caller)
        {
            Subject = subject ?? throw new ArgumentNullException(nameof(subject));
            Client = client ?? throw new ArgumentNullException(nameof(client));
            Caller = caller ?? throw new ArgumentNullException(nameof(caller));
        }

        public ClaimsPrincipal Subject { get; set; }
        public Client Client { get; set; }
        public string Caller { get; set; }
        public bool IsActive { get; set; } = true;
    }

    /// <summary>Asks the profile service for the claims of a user; it adds them to IssuedClaims.</summary>
    public class ProfileDataRequestContext
    {
        public ClaimsPrincipal Subject { get; set; }
        public Client Client { get; set; }
        public string Caller { get; set; }
        public IEnumerable<string> RequestedClaimTypes { get; set; }
        public List<Claim> IssuedClaims { get; set; } = new List<Claim>();
    }

    public class AuthorizationRequest
    {
#if IS4
        public string ClientId { get; set; }
#endif
        public Client Client { get; set; }
        public string RedirectUri { get; set; }
    }

    public class IdentityProviderName
    {
        public string Scheme { get; set; }
        public string DisplayName { get; set; }
        public bool Enabled { get; set; }
    }

    public class SecurityKeyInfo
    {
        public SecurityKey Key { get; set; }
        public string SigningAlgorithm { get; set; }
    }
}

#if IS4
namespace IdentityServer4.Validation
#else
namespace Duende.IdentityServer.Validation
#endif
{
    public class ValidationResult
    {
        public bool IsError { get; set; }
        public string Error { get; set; }
        public string ErrorDescription { get; set; }
    }

    public class ValidatedRequest
    {
        public Client Client { get; set; }
        public ClaimsPrincipal Subject { get; set; }
        public string SessionId { get; set; }
#if IS4
        public NameValueCollection Raw { get; set; }
        public Configuration.IdentityServerOptions Options { get; set; }
#endif
    }

    public class ValidatedEndSessionRequest : ValidatedRequest
    {
        public IEnumerable<string> ClientIds { get; set; }
    }

    public class EndSessionValidationResult : ValidationResult
    {
        public ValidatedEndSessionRequest ValidatedRequest { get; set; }
    }

    public interface IEndSessionRequestValidator
    {
        Task<EndSessionValidationResult> ValidateAsync(NameValueCollection parameters, ClaimsPrincipal subject);
    }
}

#if IS4
namespace IdentityServer4.Events
#else
namespace Duende.IdentityServer.Events
#endif
{
    public abstract class Event
    {
        public string Name { get; set; }
    }

    public class TokenIssuedSuccessEvent : Event
    {
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string Endpoint { get; set; }
        public string SubjectId { get; set; }
    }

    public class TokenIssuedFailureEvent : Event
    {
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string Endpoint { get; set; }
        public string SubjectId { get; set; }
        public string Error { get; set; }
        public string ErrorDescription { get; set; }
    }

    public class UnhandledExceptionEvent : Event
    {
        public UnhandledExceptionEvent(Exception ex)
        {
            Name = "Unhandled Exception";
            Details = ex?.ToString();
        }

        public string Details { get; set; }
    }
}

#if IS4
namespace IdentityServer4.Services
#else
namespace Duende.IdentityServer.Services
#endif
{
    public interface IEventService
    {
        Task RaiseAsync(Event evt);
    }

    public interface IKeyMaterialService
    {
        Task<SigningCredentials> GetSigningCredentialsAsync(IEnumerable<string> allowedAlgorithms = null);

        Task<IEnumerable<SecurityKeyInfo>> GetValidationKeysAsync();
    }

    public interface IProfileService
    {
        Task GetProfileDataAsync(ProfileDataRequestContext context);

        Task IsActiveAsync(IsActiveContext context);
    }

    public interface IUserSession
    {
        Task<ClaimsPrincipal> GetUserAsync();

        Task AddClientIdAsync(string clientId);

        Task<IEnumerable<string>> GetClientListAsync();
    }

    public interface IReturnUrlParser
    {
        Task<AuthorizationRequest> ParseAsync(string returnUrl);
    }

    public class BackChannelLogoutRequest
    {
    }

    public interface ILogoutNotificationService
    {
        Task<IEnumerable<string>> GetFrontChannelLogoutNotificationsUrlsAsync(LogoutNotificationContext context);

        Task<IEnumerable<BackChannelLogoutRequest>> GetBackChannelLogoutNotificationsAsync(LogoutNotificationContext context);
    }

    public interface IIssuerNameService
    {
        Task<string> GetCurrentAsync();
    }

    public interface IServerUrls
    {
        string BasePath { get; }
        string BaseUrl { get; }
    }
}

#if IS4
namespace IdentityServer4.Stores
#else
namespace Duende.IdentityServer.Stores
#endif
{
    public interface IClientStore
    {
        Task<Client> FindClientByIdAsync(string clientId);
    }

    public interface IResourceStore
    {
        Task<IEnumerable<IdentityResource>> FindEnabledIdentityResourcesByScopeAsync(IEnumerable<string> scopeNames);
    }

    public interface IPersistedGrantStore
    {
        Task StoreAsync(PersistedGrant grant);

        Task<PersistedGrant> GetAsync(string key);

        Task RemoveAsync(string key);
    }

    public interface IMessageStore<TModel>
    {
        Task<string> WriteAsync(Message<TModel> message);

        Task<Message<TModel>> ReadAsync(string value);
    }

#if !IS4
    public interface IIdentityProviderStore
    {
        Task<IEnumerable<IdentityProviderName>> GetAllSchemeNamesAsync();

        Task<IdentityProvider> GetBySchemeAsync(string scheme);
    }
#endif
}

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>The identity server's registration builder that plug-ins add their services to.</summary>
    public interface IIdentityServerBuilder
    {
        IServiceCollection Services { get; }
    }
}
