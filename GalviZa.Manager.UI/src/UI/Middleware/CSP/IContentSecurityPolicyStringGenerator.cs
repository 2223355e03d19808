/*
 * Builds the header value text from a complete policy configuration.
 */
#nullable disable

namespace GalviZa.Manager.UI.Middleware.CSP
{
    public interface IContentSecurityPolicyStringGenerator
    {
        string GenerateContentSecurityPolicyString(IContentSecurityPolicyConfiguration configuration);
    }
}
