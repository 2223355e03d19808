/*
 * Collects Content Security Policy settings through chained calls, and the string generator later
 * reads them back through IContentSecurityPolicyConfiguration. Every directive starts as a fresh,
 * disabled object, so it appears in the policy only after its method runs or its Enabled flag is
 * set directly. Each method switches its directive on, hands that same instance to the caller's
 * delegate to fill in, and returns this so calls can be chained. Calling a method twice reuses the
 * same instance, so settings from the earlier call stay unless the delegate overwrites them.
 */
namespace GalviZa.Manager.UI.Middleware.CSP;

/// <summary>
/// A fluent configuration interface for the CSP provider
/// </summary>
public class ContentSecurityPolicyOptions : IContentSecurityPolicyConfiguration, IFluentCspHeaderOptions
{
    /// <summary>
    /// Each default has every flag false and CustomSources null, which the generator drops from the
    /// policy.
    /// </summary>
    public IContentSecurityPolicyHeaderDirective DefaultSrcDirective { get; set; } = new ContentSecurityPolicyHeader();
    public IContentSecurityPolicyHeaderDirective ScriptSrcDirective { get; set; } = new ContentSecurityPolicyHeader();
    public IContentSecurityPolicyHeaderDirective StyleSrcDirective { get; set; } = new ContentSecurityPolicyHeader();
    public IContentSecurityPolicyHeaderDirective FontSrcDirective { get; set; } = new ContentSecurityPolicyHeader();
    public IContentSecurityPolicyHeaderDirective ImageSrcDirective { get; set; } = new ContentSecurityPolicyHeader();
    public IContentSecurityPolicyHeaderDirective FrameSrcDirective { get; set; } = new ContentSecurityPolicyHeader();
    public IContentSecurityPolicyHeaderDirective ObjectSrcDirective { get; set; } = new ContentSecurityPolicyHeader();
    public IContentSecurityPolicyHeaderDirective FrameAncestorsDirective { get; set; } = new ContentSecurityPolicyHeader();
    public IContentSecurityPolicyHeaderDirective BaseUriDirective { get; set; } = new ContentSecurityPolicyHeader();
    public IContentSecurityPolicyHeaderDirective ConnectSrcDirective { get; set; } = new ContentSecurityPolicyHeader();
    /// <summary>
    /// The default must be the fluent subclass because Sandbox casts this property to
    /// IFluentCspSandboxHeaderOptions.
    /// </summary>
    public IContentSecurityPolicySandboxHeaderDirective SandboxDirective { get; set; } = new FluentContentSecurityPolicySandboxHeader();

    public IFluentCspHeaderOptions DefaultSources(Action<IContentSecurityPolicyHeaderDirective> configurer)
    {
        // Enabled is set before the delegate runs, so the delegate can still switch the directive
        // off again.
        DefaultSrcDirective.Enabled = true;
        configurer(DefaultSrcDirective);
        return this;
    }

    public IFluentCspHeaderOptions ScriptSources(Action<IContentSecurityPolicyHeaderDirective> configurer)
    {
        ScriptSrcDirective.Enabled = true;
        configurer(ScriptSrcDirective);
        return this;
    }

    public IFluentCspHeaderOptions StyleSources(Action<IContentSecurityPolicyHeaderDirective> configurer)
    {
        StyleSrcDirective.Enabled = true;
        configurer(StyleSrcDirective);
        return this;
    }

    public IFluentCspHeaderOptions FontSources(Action<IContentSecurityPolicyHeaderDirective> configurer)
    {
        FontSrcDirective.Enabled = true;
        configurer(FontSrcDirective);
        return this;
    }

    public IFluentCspHeaderOptions ImageSources(Action<IContentSecurityPolicyHeaderDirective> configurer)
    {
        ImageSrcDirective.Enabled = true;
        configurer(ImageSrcDirective);
        return this;
    }

    public IFluentCspHeaderOptions FrameSources(Action<IContentSecurityPolicyHeaderDirective> configurer)
    {
        FrameSrcDirective.Enabled = true;
        configurer(FrameSrcDirective);
        return this;
    }

    public IFluentCspHeaderOptions ObjectSources(Action<IContentSecurityPolicyHeaderDirective> configurer)
    {
        ObjectSrcDirective.Enabled = true;
        configurer(ObjectSrcDirective);
        return this;
    }

    public IFluentCspHeaderOptions FrameAncestorSources(Action<IContentSecurityPolicyHeaderDirective> configurer)
    {
        FrameAncestorsDirective.Enabled = true;
        configurer(FrameAncestorsDirective);
        return this;
    }

    public IFluentCspHeaderOptions BaseUriSources(Action<IContentSecurityPolicyHeaderDirective> configurer)
    {
        BaseUriDirective.Enabled = true;
        configurer(BaseUriDirective);
        return this;
    }

    public IFluentCspHeaderOptions ConnectSources(Action<IContentSecurityPolicyHeaderDirective> configurer)
    {
        ConnectSrcDirective.Enabled = true;
        configurer(ConnectSrcDirective);
        return this;
    }

    public IFluentCspHeaderOptions Sandbox(Action<IFluentCspSandboxHeaderOptions> configurer)
    {
        SandboxDirective.Enabled = true;
        // The cast works only if SandboxDirective also implements IFluentCspSandboxHeaderOptions,
        // as the default instance does; assigning another implementation to the property makes
        // this line throw InvalidCastException.
        configurer((IFluentCspSandboxHeaderOptions)SandboxDirective);
        return this;
    }
}

/// <summary>
/// Adds chainable setters over the sandbox flags. Each setter only turns its flag on, so no fluent
/// call clears a flag.
/// </summary>
public class FluentContentSecurityPolicySandboxHeader : ContentSecurityPolicySandboxHeader, IFluentCspSandboxHeaderOptions
{
    public IFluentCspSandboxHeaderOptions AllowForms()
    {
        // The base qualifier is needed because the method AllowForms shares its name with the
        // inherited property and hides it inside this class; the same holds for the other setters.
        base.AllowForms = true;
        return this;
    }

    public IFluentCspSandboxHeaderOptions AllowSameOrigin()
    {
        base.AllowSameOrigin = true;
        return this;
    }

    public IFluentCspSandboxHeaderOptions AllowScripts()
    {
        base.AllowScripts = true;
        return this;
    }

    public IFluentCspSandboxHeaderOptions AllowPopups()
    {
        base.AllowPopups = true;
        return this;
    }

    public IFluentCspSandboxHeaderOptions AllowDownloads()
    {
        base.AllowDownloads = true;
        return this;
    }
}
