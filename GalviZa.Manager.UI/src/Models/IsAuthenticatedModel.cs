/*
 * Carries whether the caller is signed in, and under which username.
 */
namespace GalviZa.Manager.Models
{
    public class IsAuthenticatedModel
    {
        public bool IsAuthenticated { get; set; }
        public string Username { get; set; }
    }
}
