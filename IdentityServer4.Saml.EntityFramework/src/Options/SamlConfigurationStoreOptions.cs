using System;
using Microsoft.EntityFrameworkCore;

namespace IdentityServer4.Saml.EntityFramework.Options
{
    /// <summary>
    /// Defines the options used for the configuration store.
    /// </summary>
    public class SamlConfigurationStoreOptions
    {
        /// <summary>
        /// Passed to AddDbContext to choose the database provider and connection for the SAML
        /// configuration context.
        /// </summary>
        public Action<DbContextOptionsBuilder> ConfigureDbContext { get; set; }
    }
}
