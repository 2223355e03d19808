namespace GalviZa.Manager.Models
{
    /// <summary>
    /// An external login linked to a user.
    /// </summary>
    public class UserLoginDto
    {
        public string LoginProvider { get; set; }
        public string ProviderKey { get; set; }
        public string ProviderDisplayName { get; set; }
    }
}
