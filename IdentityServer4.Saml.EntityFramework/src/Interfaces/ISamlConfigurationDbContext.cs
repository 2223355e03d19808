namespace IdentityServer4.Saml.EntityFramework.Interfaces
{
    using System;
    using System.Threading.Tasks;
    using IdentityServer4.Saml.EntityFramework.Entities;
    using Microsoft.EntityFrameworkCore;

    /// <summary>
    /// Defines the contract for storing and retrieving saml related configuration
    /// </summary>
    public interface ISamlConfigurationDbContext : IDisposable
    {
        /// <summary>
        /// Gets / sets the service providers
        /// </summary>
        DbSet<ServiceProvider> ServiceProviders { get; set; }

        /// <summary>
        /// Saves all changes
        /// </summary>
        /// <returns>a task</returns>
        Task<int> SaveChangesAsync();
    }
}
