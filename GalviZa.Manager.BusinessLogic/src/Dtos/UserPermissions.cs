/*
 * Carries a user's permissions and policy claims as an authorization resource, with resource type
 * "permissions" and an empty resource identifier.
 */
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Dtos;

public class UserPermissions : IAuthorizationResource
{
    public IEnumerable<Permission> Permissions { get; set; }
    public IEnumerable<ClaimDto> PolicyClaims { get; set; }

    /// <summary>
    /// Starts both sequences as empty lists, so callers can enumerate them without checking for
    /// null.
    /// </summary>
    public UserPermissions()
    {
        Permissions = new List<Permission>();
        PolicyClaims = new List<ClaimDto>();
    }

    /// <summary>
    /// Stores the given sequences as passed, with no null check.
    /// </summary>
    public UserPermissions(IEnumerable<Permission> permissions, IEnumerable<ClaimDto> policyClaims)
    {
        Permissions = permissions;
        PolicyClaims = policyClaims;
    }

    public string ResourceType => "permissions";
    public string ResourceIdentifier => string.Empty;
}
