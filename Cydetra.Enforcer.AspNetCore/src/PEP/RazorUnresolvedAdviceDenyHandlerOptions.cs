namespace Cydetra.Enforcer.AspNetCore.PEP
{
    /// <summary>
    /// An options class to configure the behaviour of <see cref="RazorUnresolvedAdviceDenyHandler{T}"/>
    /// </summary>
    public class RazorUnresolvedAdviceDenyHandlerOptions
    {
        /// <summary>
        /// The path of the Razor view to use for the deny result visible to end users
        /// </summary>
        public string ViewPath { get; set; }
    }
}
