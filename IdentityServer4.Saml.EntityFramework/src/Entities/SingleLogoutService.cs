namespace IdentityServer4.Saml.EntityFramework.Entities
{
    /// <summary>
    /// Holds on SAML2 SLO service
    /// </summary>
    public class SingleLogoutService : Service
    {
    }
}
