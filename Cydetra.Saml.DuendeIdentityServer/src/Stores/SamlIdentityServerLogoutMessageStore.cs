/*
 * Stores and reads logout messages for SAML logout through IdentityServer's logout message store.
 * Store runs IdentityServer's end-session validation for the given user, puts the SAML client on
 * the validated request, and persists a logout message when that message names any client. Get
 * reads a message by the id that Store returned and maps it to the SAML model.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Duende.IdentityServer;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using Duende.IdentityServer.Validation;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.DuendeIdentityServer.Stores
{
    /// <summary>
    /// SAML IdentityServer Logout Message Store
    /// </summary>
    public class SamlIdentityServerLogoutMessageStore : ISamlIdentityServerLogoutMessageStore
    {
        /// <summary>
        /// End session request validator
        /// </summary>
        private readonly Duende.IdentityServer.Validation.IEndSessionRequestValidator endSessionValidator;

        /// <summary>
        /// Logout message store
        /// </summary>
        private readonly Duende.IdentityServer.Stores.IMessageStore<LogoutMessage> logoutMessageStore;

        /// <summary>
        /// Date Time service
        /// </summary>
        private readonly Cydetra.Saml.Services.IDateTimeService dateTimeService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlIdentityServerLogoutMessageStore" /> class.
        /// </summary>
        /// <param name="endSessionValidator">End session validator.</param>
        /// <param name="logoutMessageStore">Logout message store.</param>
        /// <param name="dateTimeService">date time service.</param>
        /// <exception cref="System.ArgumentNullException">
        /// endSessionValidator
        /// or
        /// logoutMessageStore
        /// or
        /// dateTimeService
        /// </exception>
        public SamlIdentityServerLogoutMessageStore(IEndSessionRequestValidator endSessionValidator, IMessageStore<LogoutMessage> logoutMessageStore,
                                Cydetra.Saml.Services.IDateTimeService dateTimeService)
        {
            this.endSessionValidator = endSessionValidator ?? throw new ArgumentNullException(nameof(endSessionValidator));
            this.logoutMessageStore = logoutMessageStore ?? throw new ArgumentNullException(nameof(logoutMessageStore));
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        }

        /// <summary>
        /// Stores the specified logout message and response.
        /// </summary>
        /// <param name="client">The client to logout from</param>
        /// <param name="user">The user to logout.</param>
        /// <returns></returns>
        public async Task<SamlLogoutMessageStoreResult> Store(SamlClient client, ClaimsPrincipal user)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // The empty parameter collection means validation works only from the user, with no id
            // token hint or redirect; a validator error comes back as an error result rather than
            // an exception.
            var endSessionRequestValidatedResult = await endSessionValidator.ValidateAsync(new System.Collections.Specialized.NameValueCollection(), user);
            if (endSessionRequestValidatedResult.IsError)
            {
                return SamlLogoutMessageStoreResult.Error(endSessionRequestValidatedResult.Error, endSessionRequestValidatedResult.ErrorDescription);
            }

            // A successful validation may still carry no validated request, in which case nothing
            // is stored and the method falls through to a success with a null id.
            if (endSessionRequestValidatedResult.ValidatedRequest != null)
            {
                // The validated request's client is replaced by the SAML client, so the logout
                // message records this service provider as its client.
                endSessionRequestValidatedResult.ValidatedRequest.Client = client.ToClient<Duende.IdentityServer.Models.Client>();
                var logoutMessage = new LogoutMessage(endSessionRequestValidatedResult.ValidatedRequest);

                // A null ClientIds counts as empty, so with a blank ClientId and no ClientIds
                // nothing is written.
                if (!string.IsNullOrWhiteSpace(logoutMessage.ClientId) ||
                            (logoutMessage.ClientIds?.Any() ?? false))
                {
                    var time = dateTimeService.GetCurrentUtcDateTime();
                    // The message is stamped with the current UTC time from the date time service;
                    // the id the store returns is what Get later accepts.
                    var msg = new Message<LogoutMessage>(logoutMessage, time.DateTime);
                    return SamlLogoutMessageStoreResult.Success(await logoutMessageStore.WriteAsync(msg));
                }
            }

            // A success with a null id means no logout message was stored, so callers must treat
            // the id as optional.
            return SamlLogoutMessageStoreResult.Success((string)null);
        }

        /// <summary>
        /// Gets the specified logout id.
        /// </summary>
        /// <param name="logoutId">The logout id.</param>
        /// <returns></returns>
        public async Task<Cydetra.Saml.Models.SamlLogoutMessage> Get(string logoutId)
        {
            // Blank ids and ids with no stored message both give null instead of throwing.
            if (string.IsNullOrWhiteSpace(logoutId))
            {
                return null;
            }

            var message = await logoutMessageStore.ReadAsync(logoutId);

            if (message == null)
            {
                return null;
            }

            // Only the client, client list and subject are mapped; the stored message's session id
            // is not carried over.
            return new Cydetra.Saml.Models.SamlLogoutMessage
            {
                RequestingServiceProviderId = message.Data.ClientId,
                ServiceProviderIds = message.Data.ClientIds,
                SubjectId = message.Data.SubjectId
            };
        }
    }
}
