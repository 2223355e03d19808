/*
 * Chainable sandbox permission switches: each method grants one allow- token and returns options
 * for further calls.
 */
#nullable disable

namespace GalviZa.Manager.UI.Middleware.CSP
{
    public interface IFluentCspSandboxHeaderOptions
    {
        IFluentCspSandboxHeaderOptions AllowForms();
        IFluentCspSandboxHeaderOptions AllowSameOrigin();
        IFluentCspSandboxHeaderOptions AllowScripts();
        IFluentCspSandboxHeaderOptions AllowPopups();
        IFluentCspSandboxHeaderOptions AllowDownloads();
    }
}
