namespace GalviZa.Manager.UI.Middleware.CSP;

/// <summary>
/// The sandbox directive as ContentSecurityPolicyOptions.Sandbox configures it: each call allows one
/// more thing.
/// </summary>
public class FluentContentSecurityPolicySandboxHeader : ContentSecurityPolicySandboxHeader, IFluentCspSandboxHeaderOptions
{
    IFluentCspSandboxHeaderOptions IFluentCspSandboxHeaderOptions.AllowForms()
    {
        AllowForms = true;
        return this;
    }

    IFluentCspSandboxHeaderOptions IFluentCspSandboxHeaderOptions.AllowSameOrigin()
    {
        AllowSameOrigin = true;
        return this;
    }

    IFluentCspSandboxHeaderOptions IFluentCspSandboxHeaderOptions.AllowScripts()
    {
        AllowScripts = true;
        return this;
    }

    IFluentCspSandboxHeaderOptions IFluentCspSandboxHeaderOptions.AllowPopups()
    {
        AllowPopups = true;
        return this;
    }

    IFluentCspSandboxHeaderOptions IFluentCspSandboxHeaderOptions.AllowDownloads()
    {
        AllowDownloads = true;
        return this;
    }
}
