/*
 * Extends Role with a settable list of claims that stays null until assigned.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using System.Collections.Generic;
using System.Security.Claims;

namespace GalviZa.Manager.BusinessLogic.Entities.Identity;

public class RoleWithClaims : Role
{
    public IList<Claim> Claims { get; set; }
}
