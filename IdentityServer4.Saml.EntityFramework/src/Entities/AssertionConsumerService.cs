namespace IdentityServer4.Saml.EntityFramework.Entities
{
    /// <summary>
    /// SAML2 ACS service
    /// </summary>
    public class AssertionConsumerService : Service
    {
    }
}
