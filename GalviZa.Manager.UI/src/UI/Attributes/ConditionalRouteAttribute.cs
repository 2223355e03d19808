/*
 * Route attribute that picks one of two templates when it is constructed. It uses the OpenIddict
 * template if an assembly whose name contains the OpenIddict UI marker is loaded, and the Duende
 * template otherwise.
 */
using Microsoft.AspNetCore.Mvc.Routing;
using System.Diagnostics.CodeAnalysis;

namespace GalviZa.Manager.UI.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
public class ConditionalRouteAttribute : Attribute, IRouteTemplateProvider
{
    [StringSyntax("Route")]
    public string Template { get; }

    public int? Order { get; }

    public string? Name { get; }

    public ConditionalRouteAttribute(
        [StringSyntax("Route")] string duendeTemplate,
        [StringSyntax("Route")] string openiddictTemplate)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(duendeTemplate);
        ArgumentException.ThrowIfNullOrWhiteSpace(openiddictTemplate);

        // The check runs for each attribute instance and only sees assemblies already loaded into
        // the current AppDomain at that moment; it is a case-sensitive substring test on the
        // assembly name.
        var hasOpenIddict = AppDomain.CurrentDomain.GetAssemblies()
            .FirstOrDefault(x => (x.GetName().Name ?? string.Empty).Contains("GalviZa.Manager.UI.OpenIddict")) != null;

        Template = hasOpenIddict ? openiddictTemplate : duendeTemplate;
    }
}
