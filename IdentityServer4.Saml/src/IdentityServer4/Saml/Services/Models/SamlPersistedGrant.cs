using System.Collections.Generic;
using System.Linq;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Validation.Models;

namespace IdentityServer4.Saml.Services.Models
{
    /// <summary>
    /// SAML persisted grant
    /// </summary>
    internal class SamlPersistedGrant
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SamlPersistedGrant"/> class.
        /// </summary>
        public SamlPersistedGrant()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlPersistedGrant" /> class.
        /// </summary>
        /// <param name="request">The request.</param>
        public SamlPersistedGrant(ValidatedSamlMessage request)
        {
            // This throws if the message or its Id is null, so only a parsed message can be
            // persisted.
            RequestId = request.Message.Id.Value;
            RelayState = request.RelayState;
            BindingType = request.BindingType;
            // This flattens the raw parameters into a plain dictionary for storage. For a key that
            // occurs more than once, the indexer returns the values joined by commas.
            Parameters = request.Raw.AllKeys.ToDictionary(x => x, x => request.Raw[x]);
            RawUrl = request.RawUrl;
            ResponseDestination = request.ResponseDestination;
        }
        
        /// <summary>
        /// Gets or sets the request identifier.
        /// </summary>
        /// <value>
        /// The request identifier.
        /// </value>
        public string RequestId { get; set; }
        
        /// <summary>
        /// Gets or sets the relay state.
        /// </summary>
        /// <value>
        /// The relay state.
        /// </value>
        public string RelayState { get; set; }
        
        /// <summary>
        /// Gets or sets the type of the binding.
        /// </summary>
        /// <value>
        /// The type of the binding.
        /// </value>
        public string BindingType { get; set; }
        
        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public Dictionary<string, string> Parameters { get; set; }
        
        /// <summary>
        /// Gets or sets the raw URL.
        /// </summary>
        /// <value>
        /// The raw URL.
        /// </value>
        public string RawUrl { get; set; }
        
        /// <summary>
        /// Gets or sets the response destination.
        /// </summary>
        /// <value>
        /// The response destination.
        /// </value>
        public Service ResponseDestination { get; set; }
    }
}
