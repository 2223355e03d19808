namespace Cydetra.Saml.Services
{
    /// <summary>
    /// Represents an artifact HTTP Redirect request.
    /// </summary>
    public class SamlArtifactRedirectBindingRequest : ArtifactBindingRequest
    {
        /// <summary>
        /// Has nothing beyond the artifact and relay state checks made by the base class.
        /// </summary>
        public SamlArtifactRedirectBindingRequest(string artifact, string relayState = null)
            : base(artifact, relayState)
        {
        }
    }
}
