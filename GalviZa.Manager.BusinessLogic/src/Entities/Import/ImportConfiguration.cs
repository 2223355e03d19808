using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Entities.Import;

/// <summary>
/// Used to populated from what the ui passes back to the server
/// </summary>
public class ImportConfiguration
{
    /// <summary>
    /// Per-resource choices for clients and protected resources.
    /// </summary>
    public List<ResourceConfiguration> Clients { get; set; }
    public List<ResourceConfiguration> ProtectedResources { get; set; }
}
