/*
 * Turns a CSP configuration into the text of a Content-Security-Policy header value.
 * GenerateContentSecurityPolicyString asks one of two source builders for each directive's tokens.
 * ProcessHeader then writes the directive name, each token after a space and a closing semicolon,
 * and skips any directive whose token list is null. Directives always come out in the fixed order
 * coded here, separated only by the semicolon. A configuration with nothing enabled yields an
 * empty string.
 */
using System.Text;

namespace GalviZa.Manager.UI.Middleware.CSP;

public class ContentSecurityPolicyStringGenerator : IContentSecurityPolicyStringGenerator
{
    private void ProcessHeader(StringBuilder sb, string header, List<string> sources)
    {
        // Null means the directive is disabled or has nothing set. An empty list is still written
        // as the bare name.
        if (sources == null)
            return;

        sb.Append(header);

        foreach (var source in sources)
        {
            // For example, the tokens 'self' and data: under default-src give default-src 'self'
            // data:; with no space after the semicolon.
            sb.Append(' ');
            sb.Append(source);
        }

        sb.Append(';');
    }

    /// <summary>
    /// Tokens come out in a fixed order: 'self', 'unsafe-eval', 'unsafe-inline', then custom
    /// sources verbatim and unvalidated; 'none' is emitted alone. Returns null when the directive
    /// is null, disabled or nothing is set, so the directive is dropped.
    /// </summary>
    private List<string> GetHeaderSources(IContentSecurityPolicyHeaderDirective header)
    {
        if (header == null || !header.Enabled)
            return null;

        // 'none' wins over everything else: every other flag and all custom sources are ignored
        // while it is set.
        if (header.NoneSource)
            return new List<string> { "'none'" };

        var sources = new List<string>();

        if (header.SelfSource)
            sources.Add("'self'");

        if (header.UnsafeEval)
            sources.Add("'unsafe-eval'");

        if (header.UnsafeInline)
            sources.Add("'unsafe-inline'");

        if (header.CustomSources != null)
            sources.AddRange(header.CustomSources);

        // An enabled directive with nothing set, or with only an empty CustomSources, is dropped
        // rather than written as a bare name.
        return sources.Count > 0 ? sources : null;
    }

    private List<string> GetSandboxHeaderSources(IContentSecurityPolicySandboxHeaderDirective header)
    {
        if (header == null || !header.Enabled)
            return null;

        var sources = new List<string>();

        // Flag naming from https://tools.ietf.org/html/draft-ietf-opsawg-sandbox-csp-00
        // and https://developer.mozilla.org/en-US/docs/Web/HTML/Element/iframe#attr-sandbox ("sandboxing flags")
        // are extremely confused, with the csp spec header being the inverse of the MDN spec for each flag

        if (header.AllowDownloads)
            sources.Add("allow-downloads"); // https://developer.mozilla.org/en-US/docs/Web/HTML/Element/iframe#sandbox:~:text=of%20the%20following%20is%20set%3A-,allow%2Ddownloads

        if (header.AllowForms)
            sources.Add("allow-forms"); // https://developer.mozilla.org/en-US/docs/Web/HTML/Element/iframe#sandbox:~:text=in%20the%20sandbox.-,allow%2Dforms

        if (header.AllowPopups)
            sources.Add("allow-popups"); // https://developer.mozilla.org/en-US/docs/Web/HTML/Element/iframe#sandbox:~:text=Resets%20to%20false.-,allow%2Dpopups

        if (header.AllowSameOrigin)
            sources.Add("allow-same-origin"); // https://developer.mozilla.org/en-US/docs/Web/HTML/Element/iframe#sandbox:~:text=rejected%20as%20unexpected.-,allow%2Dsame%2Dorigin

        if (header.AllowScripts)
            sources.Add("allow-scripts"); // https://developer.mozilla.org/en-US/docs/Web/HTML/Element/iframe#sandbox:~:text=the%20same%20origin.-,allow%2Dscripts

        // Unlike GetHeaderSources, an enabled sandbox with no flags returns an empty list rather
        // than null, so the output still contains sandbox; and all sandbox restrictions apply.
        return sources;
    }

    public string GenerateContentSecurityPolicyString(IContentSecurityPolicyConfiguration configuration)
    {
        // Only the configuration itself must be non-null; null directives inside it are skipped by
        // the source builders.
        ArgumentNullException.ThrowIfNull(configuration);

        var sb = new StringBuilder();

        ProcessHeader(sb, "default-src", GetHeaderSources(configuration.DefaultSrcDirective)); // https://tools.ietf.org/html/rfc7762#page-8
        ProcessHeader(sb, "script-src", GetHeaderSources(configuration.ScriptSrcDirective)); // https://tools.ietf.org/html/rfc7762#page-13
        ProcessHeader(sb, "object-src", GetHeaderSources(configuration.ObjectSrcDirective)); // https://tools.ietf.org/html/rfc7762#page-13
        ProcessHeader(sb, "style-src", GetHeaderSources(configuration.StyleSrcDirective)); // https://tools.ietf.org/html/rfc7762#page-12
        ProcessHeader(sb, "img-src", GetHeaderSources(configuration.ImageSrcDirective)); // https://tools.ietf.org/html/rfc7762#page-9
        ProcessHeader(sb, "font-src", GetHeaderSources(configuration.FontSrcDirective)); // https://tools.ietf.org/html/rfc7762#page-10
        ProcessHeader(sb, "frame-src", GetHeaderSources(configuration.FrameSrcDirective)); // https://tools.ietf.org/html/rfc7762#page-16
        ProcessHeader(sb, "frame-ancestors", GetHeaderSources(configuration.FrameAncestorsDirective)); // https://tools.ietf.org/html/rfc7762#page-17
        ProcessHeader(sb, "base-uri", GetHeaderSources(configuration.BaseUriDirective)); // https://tools.ietf.org/html/rfc7762#page-19
        ProcessHeader(sb, "connect-src", GetHeaderSources(configuration.ConnectSrcDirective)); // https://tools.ietf.org/html/rfc7762#page-19
        ProcessHeader(sb, "sandbox", GetSandboxHeaderSources(configuration.SandboxDirective)); // https://developer.mozilla.org/en-US/docs/Web/HTTP/CSP#sandbox

        // For example, if DefaultSources sets SelfSource and ScriptSources sets NoneSource, the
        // result is default-src 'self';script-src 'none'; with no separating space.
        return sb.ToString();
    }
}
