/*
 * Carries the name and description supplied when creating a role.
 */
namespace GalviZa.Manager.Models
{
    public class CreateRoleDto
    {

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
