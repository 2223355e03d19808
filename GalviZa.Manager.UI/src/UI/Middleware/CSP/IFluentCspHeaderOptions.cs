/*
 * Fluent builder for a policy: each method takes a callback that configures one directive and
 * returns the builder, so calls can be chained.
 */
#nullable disable

using System;

namespace GalviZa.Manager.UI.Middleware.CSP
{
    public interface IFluentCspHeaderOptions
    {
        /// <summary>
        /// The callbacks receive the same directive interface that the configuration exposes, so
        /// they set its keyword flags and CustomSources directly.
        /// </summary>
        IFluentCspHeaderOptions DefaultSources(Action<IContentSecurityPolicyHeaderDirective> configurer);
        IFluentCspHeaderOptions ScriptSources(Action<IContentSecurityPolicyHeaderDirective> configurer);
        IFluentCspHeaderOptions StyleSources(Action<IContentSecurityPolicyHeaderDirective> configurer);
        IFluentCspHeaderOptions FontSources(Action<IContentSecurityPolicyHeaderDirective> configurer);
        IFluentCspHeaderOptions ImageSources(Action<IContentSecurityPolicyHeaderDirective> configurer);
        IFluentCspHeaderOptions FrameSources(Action<IContentSecurityPolicyHeaderDirective> configurer);
        IFluentCspHeaderOptions ObjectSources(Action<IContentSecurityPolicyHeaderDirective> configurer);
        IFluentCspHeaderOptions FrameAncestorSources(Action<IContentSecurityPolicyHeaderDirective> configurer);
        IFluentCspHeaderOptions BaseUriSources(Action<IContentSecurityPolicyHeaderDirective> configurer);
        IFluentCspHeaderOptions ConnectSources(Action<IContentSecurityPolicyHeaderDirective> configurer);
        /// <summary>
        /// Sandbox differs from the other methods: its callback gets chainable sandbox options
        /// instead of a directive object with source settings.
        /// </summary>
        IFluentCspHeaderOptions Sandbox(Action<IFluentCspSandboxHeaderOptions> configurer);
    }
}
