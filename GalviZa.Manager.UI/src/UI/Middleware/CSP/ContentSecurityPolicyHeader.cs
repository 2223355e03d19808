namespace GalviZa.Manager.UI.Middleware.CSP;

/// <summary>
/// A configuration object representing a single source directive for the Content Security Policy
/// </summary>
public class ContentSecurityPolicyHeader : IContentSecurityPolicyHeaderDirective
{
    /// <summary>
    /// Enables or disables the directive
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// If true, adds the 'none' source the the directive
    /// </summary>
    public bool NoneSource { get; set; }

    /// <summary>
    /// If true, adds the 'self' source to the directive
    /// </summary>
    public bool SelfSource { get; set; }

    /// <summary>
    /// Custom sources to include if not represented by a pram, ex https://example.com
    /// </summary>
    public IEnumerable<string> CustomSources { get; set; }

    /// <summary>
    /// Adds the 'unsafe-inline' option to the CSP properties. This is generally a bad idea to enable because it means that all embedded javascript and style tags are allowed. However in development it may be convenient
    /// </summary>
    public bool UnsafeInline { get; set; }

    /// <summary>
    /// Adds the 'unsafe-eval' option to the CSP properties if set to true. Generally should be avoided however it is sometimes necessary for things like web workers that work with web assembly
    /// </summary>
    public bool UnsafeEval { get; set; }
}
