/*
 * Authorization requirement that only holds the permissions a policy demands; checking them is
 * left to a handler.
 */
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using Microsoft.AspNetCore.Authorization;

namespace GalviZa.Manager.Api.Policy;

public class PermissionRequirement : IAuthorizationRequirement
{
    public Permission[] Permissions { get;  }
    public PermissionRequirement(Permission[] permissions)
    {
        Permissions = permissions;
    }
}
