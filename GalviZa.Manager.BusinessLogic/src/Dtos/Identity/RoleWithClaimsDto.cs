/*
 * Extends RoleDto with a settable list of ClaimDto entries for that role.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Models;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Dtos.Identity;

public class RoleWithClaimsDto : RoleDto
{
    public IList<ClaimDto> Claims { get; set; }
}
