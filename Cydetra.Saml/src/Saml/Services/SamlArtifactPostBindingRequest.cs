using System;

namespace Cydetra.Saml.Services
{
    /// <summary>
    /// Represents an artifact HTTP POST request.
    /// </summary>
    public class SamlArtifactPostBindingRequest : ArtifactBindingRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SamlArtifactPostBindingRequest"/> class.
        /// </summary>
        public SamlArtifactPostBindingRequest(string artifact, string destination, string relayState = null)
            : base(artifact, relayState)
        {
            // The destination is needed because it becomes the form action in the generated POST
            // page.
            if (string.IsNullOrWhiteSpace(destination))
            {
                throw new ArgumentNullException(nameof(destination));
            }

            Destination = destination;
        }

        /// <summary>
        /// Gets the message destination
        /// </summary>
        public string Destination { get; }
    }
}
