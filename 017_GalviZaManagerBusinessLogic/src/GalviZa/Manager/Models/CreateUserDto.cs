using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// Input for creating a user; a blank password creates the user without one.
    /// </summary>
    public class CreateUserDto
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public List<RoleDto> Roles { get; set; }
        public List<ClaimDto> Claims { get; set; }
    }
}
