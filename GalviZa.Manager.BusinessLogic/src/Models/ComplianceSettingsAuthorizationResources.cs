/*
 * Two authorization resources, both typed "compliance" with an empty identifier, so they differ
 * only by class.
 */
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Models;

public class ComplianceSettingsResource : IAuthorizationResource
{
    public string ResourceType => "compliance";
    public string ResourceIdentifier => string.Empty;
}

public class ComplianceViewResource : IAuthorizationResource
{
    public string ResourceType => "compliance";
    public string ResourceIdentifier => string.Empty;
}
