namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    /// <summary>
    /// A user row of a role's member search, flagged with whether the user holds the role.
    /// </summary>
    public class LightweightUserIsInRole
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public bool IsInRole { get; set; }
    }
}
