/*
 * Settings for one source-list directive: an on/off switch, flags for the 'none', 'self',
 * 'unsafe-inline' and 'unsafe-eval' keywords, plus custom sources.
 */
#nullable disable

using System.Collections.Generic;

namespace GalviZa.Manager.UI.Middleware.CSP
{
    public interface IContentSecurityPolicyHeaderDirective
    {
        bool Enabled { get; set; }
        bool NoneSource { get; set; }
        bool SelfSource { get; set; }
        bool UnsafeInline { get; set; }
        bool UnsafeEval { get; set; }
        IEnumerable<string> CustomSources { get; set; }
    }
}
