using System;
using System.Collections.Generic;
using Duende.IdentityServer.Models;

namespace Cydetra.Saml.DuendeIdentityServer.Services.Models
{
    /// <summary>
    /// SAML Logout Request 
    /// </summary>
    public class SamlLogoutRequest : Cydetra.Saml.Services.ISamlLogoutRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SamlLogoutRequest" /> class.
        /// </summary>
        /// <param name="request">The IS4 based request.</param>
        /// <exception cref="System.ArgumentNullException">request is not defined</exception>
        public SamlLogoutRequest(LogoutRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The logout request's client ids become service provider ids, since SAML service
            // providers are IdentityServer clients.
            RequestingServiceProviderId = request.ClientId;
            // The client id list is taken as is, not copied.
            ServiceProviderIds = request.ClientIds;
            SubjectId = request.SubjectId;
            SessionId = request.SessionId;
        }

        /// <summary>
        /// Gets the requesting service provider identifier.
        /// </summary>
        /// <value>
        /// The requesting service provider identifier.
        /// </value>
        public string RequestingServiceProviderId { get; }

        /// <summary>
        /// Gets the service provider ids to logout from.
        /// </summary>
        /// <value>
        /// The service provider client ids that the request was made by.
        /// </value>
        public IEnumerable<string> ServiceProviderIds { get; }

        /// <summary>
        /// Gets the subject id.
        /// </summary>
        /// <value>
        /// The subject identifier.
        /// </value>
        public string SubjectId { get; }

        /// <summary>
        /// Gets the session identifier.
        /// </summary>
        /// <value>
        /// The session identifier.
        /// </value>
        public string SessionId { get; }
    }
}
