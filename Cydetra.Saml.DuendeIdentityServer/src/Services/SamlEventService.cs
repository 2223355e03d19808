using System;
using System.Threading.Tasks;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Services;
using Cydetra.Saml.DuendeIdentityServer.Events;
using Cydetra.Saml.Events;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
    /// <summary>
    /// SAML event service
    /// </summary>
    public class SamlEventService : ISamlEventService
    {
        /// <summary>
        /// Event service for RP and endpoint events
        /// </summary>
        private readonly Duende.IdentityServer.Services.IEventService eventService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlEventService"/> class.
        /// </summary>
        /// <param name="eventService">Event service for RP and endpoint events</param>
        public SamlEventService(Duende.IdentityServer.Services.IEventService eventService)
        {
            this.eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
        }

        /// <summary>
        /// Raises the event
        /// </summary>
        /// <param name="evt">The event.</param>
        public async Task RaiseAsync(SamlEvent evt)
        {
            // Only SAML events with an IdentityServer counterpart are forwarded.
            var idsEvent = ConvertToIdentityServerEvent(evt);

            if (idsEvent == null)
            {
                // Unmapped event types are dropped silently, not raised.
                return;
            }

            await eventService.RaiseAsync(idsEvent);
        }

        /// <summary>
        /// Convert to Identity Server Event
        /// </summary>
        /// <param name="samlEvent">SAML Sso event to convert.</param>
        /// <returns>The IdentityServer specific event</returns>
        private Event ConvertToIdentityServerEvent(SamlEvent samlEvent)
        {
            // Add a case here for every new SAML event type that should reach IdentityServer
            // sinks; anything else maps to null.
            return samlEvent switch
            {
                SamlTokenIssuedSuccessEvent ev => new SamlIdsTokenIssuedSuccessEvent(ev),
                SamlTokenIssuedFailureEvent ev => new SamlIdsTokenIssuedFailureEvent(ev),
                SamlUnhandledExceptionEvent ev => new SamlIdsUnhandledExceptionEvent(ev),
                _ => null,
            };
        }
    }
}
