namespace GalviZa.Manager.Models
{
    /// <summary>
    /// A user row of a role's member search, flagged with whether the user holds the role.
    /// </summary>
    public class UserLightweightIsInRoleDto
    {
        public string Subject { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsInRole { get; set; }
    }
}
