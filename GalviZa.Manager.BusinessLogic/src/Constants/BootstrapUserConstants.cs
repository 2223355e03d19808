/*
 * Fixed first name, last name and email used for a bootstrap user.
 */
namespace GalviZa.Manager.BusinessLogic.Constants
{
    public static class BootstrapUserConstants
    {
        public const string FirstName = "Bootstrap";
        public const string LastName = "User";
        public const string Email = "info@bootstrap.example";
    }
}
