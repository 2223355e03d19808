namespace GalviZa.Manager.UI.Middleware.CSP;

/// <summary>
/// A configuration object representing a collection of source directives for the Content Security Policy
/// </summary>
public class ContentSecurityPolicySandboxHeader : IContentSecurityPolicySandboxHeaderDirective
{
    /// <summary>
    /// Enables or disables the directive
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Allow: HTML form to be submitted
    /// </summary>
    public bool AllowForms { get; set; }

    /// <summary>
    /// Allow: HTML content to be treated as being from the same origin
    /// </summary>
    public bool AllowSameOrigin { get; set; }

    /// <summary>
    /// Allow: JavaScript
    /// </summary>
    /// <remarks>Note that the flag does not allow for pop-ups to be opened via JavaScript</remarks>
    public bool AllowScripts { get; set; }

    /// <summary>
    /// Allow: Opening pop-ups via open(), showModalDialog() and other similar JavaScript functions
    /// </summary>
    public bool AllowPopups { get; set; }

    /// <summary>
    /// Allow: File downloads by using: `<a download href="example.com">`
    /// </summary>
    public bool AllowDownloads { get; set; }
}
