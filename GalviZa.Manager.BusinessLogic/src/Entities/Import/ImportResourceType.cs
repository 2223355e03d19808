/*
 * The four resource kinds an import handles, matching the Import audit descriptions.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Import
{
    public enum ImportResourceType
    {
        Client,
        ClaimType,
        IdentityResource,
        ProtectedResource
    }
}
