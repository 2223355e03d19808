/*
 * Reports assembly names used to locate migrations. The six shared context types map to the
 * assembly containing this class. Any other context type, and the startup name, map to
 * TStartupProvider's assembly. Null assembly names come back as empty strings.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Shared.DbContexts;
using CYDETRA.Audit.EF;
using Cydetra.Saml.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using System.Reflection;

namespace GalviZa.Manager.UI.Configurations
{
    public class SharedAssemblyNameProvider<TStartupProvider> : IAssemblyNameProvider where TStartupProvider : IAssemblyNameProvider
    {
        public string GetStartupAssemblyName()
        {
            return typeof(TStartupProvider).Assembly.GetName().Name ?? string.Empty;
        }

        public string GetAssemblyNameByContext<TContext>()
        {
            // Types are compared exactly, so a derived type such as SqliteIdentityDbContext does
            // not match and falls through to the startup assembly.
            if (typeof(TContext) == typeof(GalviZaDbContext) ||
                typeof(TContext) == typeof(AuditDatabaseContext) ||
                typeof(TContext) == typeof(DataProtectionKeyDbContext) ||
                typeof(TContext) == typeof(SamlConfigurationDbContext) ||
                typeof(TContext) == typeof(SamlArtifactDbContext) ||
                typeof(TContext) == typeof(CydetraDynamicAuthDbContext))
            {
                return typeof(SharedAssemblyNameProvider<TStartupProvider>).Assembly.GetName().Name ?? string.Empty;
            }

            return GetAssembly().GetName().Name ?? string.Empty;
        }

        /// <summary>
        /// Returns the assembly of the startup provider type, which is also the fallback for
        /// unlisted contexts.
        /// </summary>
        public Assembly GetAssembly()
        {
            return typeof(TStartupProvider).Assembly;
        }
    }
}
