using System;

namespace Cydetra.Saml.Services
{
    /// <summary>
    /// Represents the common properties for both HTTP Redirect and Http Post requests.
    /// </summary>
    public abstract class ArtifactBindingRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ArtifactBindingRequest"/> class.
        /// </summary>
        protected ArtifactBindingRequest(string artifact, string relayState = null)
        {
            // A blank artifact is rejected when the object is built, so every instance holds a
            // non-blank artifact. RelayState may be null.
            if (string.IsNullOrWhiteSpace(artifact))
            {
                throw new ArgumentNullException(nameof(artifact));
            }

            Artifact = artifact;
            RelayState = relayState;
        }

        /// <summary>
        /// Gets the artifact.
        /// </summary>
        public string Artifact { get; }

        /// <summary>
        /// Gets the relay state.
        /// </summary>
        public string RelayState { get; }
    }
}
