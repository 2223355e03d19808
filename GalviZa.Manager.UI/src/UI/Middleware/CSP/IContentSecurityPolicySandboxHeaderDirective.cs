/*
 * Settings for the sandbox directive: an on/off switch and one flag per allow- token it may grant.
 */
#nullable disable

namespace GalviZa.Manager.UI.Middleware.CSP
{
    public interface IContentSecurityPolicySandboxHeaderDirective
    {
        bool Enabled { get; set; }
        bool AllowForms { get; set; }
        bool AllowSameOrigin { get; set; }
        bool AllowScripts { get; set; }
        bool AllowPopups { get; set; }
        bool AllowDownloads { get; set; }
    }
}
