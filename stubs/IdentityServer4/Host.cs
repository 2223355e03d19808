// Stand-in for the IdentityServer4 4.x host surfaces that only its SAML plug-in (IdentityServer4.Saml) calls: endpoints, the interaction response, client configuration validation, signing credentials, content security policy options, constants and principal/request extensions.
using System.Threading.Tasks;
using IdentityServer4.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;

namespace IdentityServer4.Hosting
{
    /// <summary>Handles a request to one of the host's endpoints.</summary>
    public interface IEndpointHandler
    {
        Task<IEndpointResult> ProcessAsync(HttpContext context);
    }

    /// <summary>Writes an endpoint's response.</summary>
    public interface IEndpointResult
    {
        Task ExecuteAsync(HttpContext context);
    }
}

namespace IdentityServer4.ResponseHandling
{
    /// <summary>Whether the user must sign in before the response is sent.</summary>
    public class InteractionResponse
    {
        public bool IsLogin { get; set; }
    }
}

namespace IdentityServer4.Validation
{
    public class ClientConfigurationValidationContext
    {
        public ClientConfigurationValidationContext(Client client)
        {
            Client = client;
        }

        public Client Client { get; }
    }

    public interface IClientConfigurationValidator
    {
        Task ValidateAsync(ClientConfigurationValidationContext context);
    }
}

namespace IdentityServer4.Stores
{
    public interface ISigningCredentialStore
    {
        Task<SigningCredentials> GetSigningCredentialsAsync();
    }
}

namespace IdentityServer4.Models
{
    public enum CspLevel { One = 0, Two = 1 }
}

namespace IdentityServer4.Configuration
{
    public class CspOptions
    {
        public CspLevel Level { get; set; } = CspLevel.Two;
    }
}

namespace IdentityServer4
{
    public static partial class IdentityServerConstants
    {
        public static class ProfileIsActiveCallers
        {
            public const string AuthorizeEndpoint = "AuthorizeEndpoint";
        }
    }
}

namespace IdentityServer4.Extensions
{
    using System.Security.Claims;
    using System.Security.Principal;

    public static class PrincipalExtensions
    {
        public static bool IsAuthenticated(this IPrincipal principal) => principal?.Identity?.IsAuthenticated == true;

        /// <summary>The user's "sub" claim, or null.</summary>
        public static string GetSubjectId(this IPrincipal principal) => (principal?.Identity as ClaimsIdentity)?.FindFirst("sub")?.Value;
    }

    public static class HeaderDictionaryExtensions
    {
        /// <summary>Sets the response's content security policy, unless one is set already.</summary>
        public static void AddCspHeaders(this IHeaderDictionary headers, IdentityServer4.Configuration.CspOptions options, string value)
        {
            if (!headers.ContainsKey("Content-Security-Policy"))
            {
                headers["Content-Security-Policy"] = value;
            }
        }
    }

    public static class HttpContextExtensions
    {
        public static string GetIdentityServerBasePath(this HttpContext context) => context.Request.PathBase.Value;

        /// <summary>The issuer: the host's own address, as the request reached it.</summary>
        public static string GetIdentityServerIssuerUri(this HttpContext context) =>
            $"{context.Request.Scheme}://{context.Request.Host.Value}{context.Request.PathBase.Value}".TrimEnd('/');
    }
}
