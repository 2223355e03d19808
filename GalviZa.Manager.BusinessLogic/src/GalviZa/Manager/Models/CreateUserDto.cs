using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// Input for creating a user; a blank password creates the user without one.
    /// </summary>
    public class CreateUserDto
    {
        public string Username { get; set; }
        /// <summary>
        /// Left out of the audit description of a new user (as a protected resource's secrets are).
        /// </summary>
        [IgnorePropertyComparison]
        public string Password { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public List<RoleDto> Roles { get; set; }
        public List<ClaimDto> Claims { get; set; }
    }
}
