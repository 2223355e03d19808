using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// A user with its roles, claims and second-factor state.
    /// </summary>
    public class UserDto : UserLightWeightDto
    {
        public List<RoleDto> Roles { get; set; }
        public List<ClaimDto> Claims { get; set; }
        public bool TwoFactorEnabled { get; set; }
        public bool TotpEnabled { get; set; }
    }
}
