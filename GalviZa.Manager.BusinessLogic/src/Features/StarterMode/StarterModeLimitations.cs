/*
 * Two counts for starter mode that are visible only inside this assembly: 10 users and 4 clients.
 */
namespace GalviZa.Manager.BusinessLogic.Features.StarterMode
{
    static class StarterModeLimitations
    {
        internal static readonly int Users = 10;
        internal static readonly int Clients = 4;
    }
}
