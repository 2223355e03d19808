/*
 * Carries whether the current user is signed in and their username.
 */
namespace GalviZa.Manager.UI.Models;

public class IsAuthenticatedModel
{
    public bool   IsAuthenticated { get; set; }
    public string Username        { get; set; }
}
