using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Duende.IdentityServer.Models;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
    /// <summary>
    /// Logout Notification Service that adds iframe SAML SLO callback Url to default IS implementation.
    /// </summary>
    public class DecoratedLogoutNotificationService : Duende.IdentityServer.Services.ILogoutNotificationService
    {
        /// <summary>
        /// Logout notification service, use the default implementation
        /// </summary>
        private readonly Duende.IdentityServer.Services.ILogoutNotificationService inner;

        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger<DecoratedLogoutNotificationService> logger;

        /// <summary>
        /// Logout message store
        /// </summary>
        private readonly Duende.IdentityServer.Stores.IMessageStore<LogoutMessage> logoutMessageStore;

        /// <summary>
        /// Time provider
        /// </summary>
        private readonly TimeProvider timeProvider;

        /// <summary>
        /// The SAML IdP options
        /// </summary>
        private readonly SamlIdpOptions samlIdpOptions;

        /// <summary>
        /// Path configuration options
        /// </summary>
        private readonly ISamlPathConfiguration pathConfiguration;

        /// <summary>
        /// Initializes a new instance of the <see cref="DecoratedLogoutNotificationService"/> class.
        /// </summary>
        /// <param name="inner">Logout notification service, use the default implementation.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="logoutMessageStore">Logout message store.</param>
        /// <param name="timeProvider">Time provider.</param>
        /// <param name="samlIdpOptions">Saml IdP Options.</param>
        /// <param name="pathConfiguration">Path configuration settings.</param>
        /// <exception cref="System.ArgumentNullException">
        /// inner
        /// or
        /// logger
        /// or
        /// logoutMessageStore
        /// or
        /// timeProvider
        /// or
        /// samlIdpOptions
        /// or
        /// pathConfiguration
        /// </exception>
        public DecoratedLogoutNotificationService(
            Duende.IdentityServer.Services.ILogoutNotificationService inner,
            ILogger<DecoratedLogoutNotificationService> logger,
            Duende.IdentityServer.Stores.IMessageStore<LogoutMessage> logoutMessageStore,
            TimeProvider timeProvider,
            SamlIdpOptions samlIdpOptions,
            ISamlPathConfiguration pathConfiguration)
        {
            this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.logoutMessageStore = logoutMessageStore ?? throw new ArgumentNullException(nameof(logoutMessageStore));
            this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
            this.samlIdpOptions = samlIdpOptions ?? throw new ArgumentNullException(nameof(samlIdpOptions));
            this.pathConfiguration = pathConfiguration ?? throw new ArgumentNullException(nameof(pathConfiguration));
        }

        /// <summary>
        /// Gets the front channel logout notifications as an asynchronous operation.
        /// </summary>
        /// <param name="context">Current logout context.</param>
        /// <returns>A task that returns a list of IFrame urls to render to facilitate Front channel logout.</returns>
        public async Task<IEnumerable<string>> GetFrontChannelLogoutNotificationsUrlsAsync(LogoutNotificationContext context)
        {
            // The inner service's URLs are always kept; the SAML callback is only ever appended
            // after them.
            var result = await inner.GetFrontChannelLogoutNotificationsUrlsAsync(context);

            // With iframe SLO disabled, front-channel logout behaves exactly as the inner service
            // does.
            if (!samlIdpOptions.UseIFramesForSlo)
            {
                logger.LogDebug("SAML IdP SLO via iFrames is not enabled.");
                return result;
            }

            // Subject and session are both needed to build the logout message; without either, the
            // SAML callback is skipped and only a warning is logged.
            if (string.IsNullOrEmpty(context.SubjectId))
            {
                logger.LogWarning("Logout notification context is missing SubjectId.");
                return result;
            }

            if (string.IsNullOrEmpty(context.SessionId))
            {
                logger.LogWarning("Logout notification context is missing SessionId.");
                return result;
            }

            // A fresh logout message is stored so the callback can look up the session's clients
            // by its id later.
            var logoutId = await CreateLogoutId(context);

            // Null when the session has no clients; the SAML callback is then left out.
            if (string.IsNullOrEmpty(logoutId))
            {
                logger.LogWarning("Logout Id could not be generated to execute IdP-Initiated SAML SLO");
                return result;
            }

            var samlFrameCallbackUrl = pathConfiguration.IssuerUri
                .EnsureTrailingSlash()
                + samlIdpOptions.SamlEndpoint.EnsureTrailingSlash()
                + "slo/callback";
            var samlFrontChannelCallbackUrl = samlFrameCallbackUrl.AddQueryString("logoutId", logoutId);

            // Copied to a list because the inner result may be a read-only or lazy sequence.
            var updated = result.ToList();
            updated.Add(samlFrontChannelCallbackUrl);

            result = updated;

            return result;
        }

        /// <summary>
        /// Gets the specified Logout context via the configured inner service.
        /// </summary>
        /// <param name="context">Logout context.</param>
        /// <returns>A task that returns a list of back channel logout requests from the inner service.</returns>
        public Task<IEnumerable<Duende.IdentityServer.Services.BackChannelLogoutRequest>> GetBackChannelLogoutNotificationsAsync(LogoutNotificationContext context)
        {
            // Back-channel logout is passed through unchanged; SAML SLO here uses only the
            // front-channel iframe.
            return inner.GetBackChannelLogoutNotificationsAsync(context);
        }

        /// <summary>
        /// Creates the logout identifier.
        /// </summary>
        /// <param name="context">Logout notification context.</param>
        /// <returns>The generated logout message id.</returns>
        private async Task<string> CreateLogoutId(LogoutNotificationContext context)
        {
            // ClientIds is assumed non-null here; an empty list means no logout message is
            // written.
            if (context.ClientIds.Any())
            {
                var message = new Message<LogoutMessage>(new LogoutMessage
                {
                    SubjectId = context.SubjectId,
                    SessionId = context.SessionId,
                    ClientIds = context.ClientIds
                }, timeProvider.GetUtcNow().UtcDateTime);

                var logoutId = await logoutMessageStore.WriteAsync(message);

                return logoutId;
            }

            return null;
        }
    }
}
