/*
 * Holds one settings object per Content Security Policy directive, ten source-list directives plus
 * sandbox, as the input that IContentSecurityPolicyStringGenerator turns into a header value.
 */
#nullable disable


namespace GalviZa.Manager.UI.Middleware.CSP
{
    public interface IContentSecurityPolicyConfiguration
    {
        IContentSecurityPolicyHeaderDirective DefaultSrcDirective { get; set; }
        IContentSecurityPolicyHeaderDirective ScriptSrcDirective { get; set; }
        IContentSecurityPolicyHeaderDirective StyleSrcDirective { get; set; }
        IContentSecurityPolicyHeaderDirective FontSrcDirective { get; set; }
        IContentSecurityPolicyHeaderDirective ImageSrcDirective { get; set; }
        IContentSecurityPolicyHeaderDirective FrameSrcDirective { get; set; }
        IContentSecurityPolicyHeaderDirective ObjectSrcDirective { get; set; }
        IContentSecurityPolicyHeaderDirective FrameAncestorsDirective { get; set; }
        /// <summary>
        /// Sandbox has its own type because it takes permission flags such as allow-forms rather
        /// than a source list.
        /// </summary>
        IContentSecurityPolicySandboxHeaderDirective SandboxDirective { get; set; }
        IContentSecurityPolicyHeaderDirective BaseUriDirective { get; set; }
        /// <summary>
        /// Each property is settable, so a whole directive can be swapped rather than only edited.
        /// </summary>
        IContentSecurityPolicyHeaderDirective ConnectSrcDirective { get; set; }

    }
}
