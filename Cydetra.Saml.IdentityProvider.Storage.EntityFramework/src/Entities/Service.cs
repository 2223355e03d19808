namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities
{
    /// <summary>
    /// An endpoint of a service provider: its binding, location and index.
    /// </summary>
    public abstract class Service
    {
        public int Id { get; set; }

        public string Binding { get; set; }

        public string Location { get; set; }

        public int Index { get; set; }

        public bool IsDefault { get; set; }

        public ServiceProvider ServiceProvider { get; set; }
    }

    public class AssertionConsumerService : Service
    {
    }

    public class SingleLogoutService : Service
    {
    }

    public class ArtifactResolutionService : Service
    {
    }
}
