// Stand-in for the identity server host's options, dynamic provider hooks and end-session result that the SAML plug-ins call (Duende IdentityServer; its options also for IdentityServer4 4.x where built with IS4).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
#if IS4
using IdentityServer4.Configuration;
using IdentityServer4.Models;
using IdentityServer4.Stores;
using IdentityServer4.Validation;
#else
using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using Duende.IdentityServer.Validation;
#endif
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

#if IS4
namespace IdentityServer4.Configuration
#else
namespace Duende.IdentityServer.Configuration
#endif
{
    public class IdentityServerOptions
    {
        public UserInteractionOptions UserInteraction { get; set; } = new UserInteractionOptions();
#if IS4
        public AuthenticationOptions Authentication { get; set; } = new AuthenticationOptions();
#else
        public DynamicProviderOptions DynamicProviders { get; set; } = new DynamicProviderOptions();
#endif
    }

#if IS4
    public class AuthenticationOptions
    {
        public bool RequireAuthenticatedUserForSignOutMessage { get; set; }
    }

#endif
    /// <summary>Where the host's sign-in, sign-out and error pages are, and the names of their query parameters.</summary>
    public class UserInteractionOptions
    {
        public string LoginUrl { get; set; } = "/account/login";
        public string LoginReturnUrlParameter { get; set; } = "returnUrl";
        public string LogoutUrl { get; set; } = "/account/logout";
        public string LogoutIdParameter { get; set; } = "logoutId";
        public string ErrorUrl { get; set; } = "/home/error";
        public string ErrorIdParameter { get; set; } = "errorId";
    }

#if !IS4

    /// <summary>The kinds of provider that can be added at run time, by their stored type name.</summary>
    public class DynamicProviderOptions
    {
        private readonly Dictionary<string, DynamicProviderType> providers = new Dictionary<string, DynamicProviderType>();

        public void AddProviderType<THandler, TOptions, TIdentityProvider>(string type)
            where THandler : IAuthenticationRequestHandler
            where TOptions : AuthenticationSchemeOptions, new()
            where TIdentityProvider : IdentityProvider
        {
            providers[type] = new DynamicProviderType(typeof(THandler), typeof(TOptions), typeof(TIdentityProvider));
        }

        /// <summary>The stored type name that a provider class was added under, or null.</summary>
        internal string FindProviderType(Type identityProviderType) =>
            providers.FirstOrDefault(x => x.Value.IdentityProviderType == identityProviderType).Key;

        private record DynamicProviderType(Type HandlerType, Type OptionsType, Type IdentityProviderType);
    }
#endif
}
#if !IS4

namespace Duende.IdentityServer.Hosting.DynamicProviders
{
    public class ConfigureAuthenticationContext<TAuthenticationOptions, TIdentityProvider>
        where TAuthenticationOptions : AuthenticationSchemeOptions
        where TIdentityProvider : IdentityProvider
    {
        public TAuthenticationOptions AuthenticationOptions { get; set; }
        public TIdentityProvider IdentityProvider { get; set; }
    }

    /// <summary>
    /// Fills in the options of a provider added at run time: the provider stored under the scheme
    /// name is read from the store and handed to Configure, when it is of the type this class
    /// configures.
    /// </summary>
    public abstract class ConfigureAuthenticationOptions<TAuthenticationOptions, TIdentityProvider> : IConfigureNamedOptions<TAuthenticationOptions>
        where TAuthenticationOptions : AuthenticationSchemeOptions
        where TIdentityProvider : IdentityProvider
    {
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly ILogger<ConfigureAuthenticationOptions<TAuthenticationOptions, TIdentityProvider>> logger;

        protected ConfigureAuthenticationOptions(IHttpContextAccessor httpContextAccessor, ILogger<ConfigureAuthenticationOptions<TAuthenticationOptions, TIdentityProvider>> logger)
        {
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Configure(TAuthenticationOptions options)
        {
        }

        public void Configure(string name, TAuthenticationOptions options)
        {
            var services = httpContextAccessor.HttpContext?.RequestServices;
            var store = services?.GetService<IIdentityProviderStore>();
            var provider = store?.GetBySchemeAsync(name).GetAwaiter().GetResult();
            if (provider == null)
            {
                return;
            }

            var type = services.GetService<IOptions<IdentityServerOptions>>()?.Value.DynamicProviders.FindProviderType(typeof(TIdentityProvider));
            if (type != provider.Type)
            {
                return;
            }

            logger.LogDebug("Configuring the dynamic provider {Scheme}", name);
            Configure(new ConfigureAuthenticationContext<TAuthenticationOptions, TIdentityProvider>
            {
                AuthenticationOptions = options,
                IdentityProvider = provider as TIdentityProvider ?? (TIdentityProvider)Activator.CreateInstance(typeof(TIdentityProvider), provider),
            });
        }

        protected abstract void Configure(ConfigureAuthenticationContext<TAuthenticationOptions, TIdentityProvider> context);
    }
}

namespace Duende.IdentityServer.Endpoints.Results
{
    /// <summary>Ends the end-session request: to the host's error page on an error, else to its sign-out page.</summary>
    public class EndSessionResult
    {
        private readonly EndSessionValidationResult result;

        public EndSessionResult(EndSessionValidationResult result)
        {
            this.result = result ?? throw new ArgumentNullException(nameof(result));
        }

        public Task ExecuteAsync(HttpContext context)
        {
            var userInteraction = context.RequestServices.GetService<IOptions<IdentityServerOptions>>()?.Value.UserInteraction ?? new UserInteractionOptions();
            var url = result.IsError
                ? QueryString.Create("error", result.Error ?? string.Empty).Add("error_description", result.ErrorDescription ?? string.Empty).ToUriComponent()
                : string.Empty;
            context.Response.Redirect((result.IsError ? userInteraction.ErrorUrl : userInteraction.LogoutUrl) + url);
            return Task.CompletedTask;
        }
    }
}
#endif
