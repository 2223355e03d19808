/*
 * Builds IRoleManager instances bound to a DbContext that the caller supplies. The validators,
 * normalizer, error describer and logger are injected into the factory once and reused for every
 * manager it creates. Each Create call wraps the given context in a new GalviZaRoleStore with
 * automatic saving turned off. Role changes made through the returned manager therefore stay
 * pending in that context until its owner saves it, so they can share one save with other work on
 * the same context.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    /// <summary>
    /// RoleManagerFactory
    /// </summary>
    public class GalviZaRoleManagerFactory : IRoleManagerFactory
    {
        private readonly IEnumerable<IRoleValidator<GalviZaRole>> roleValidators;
        private readonly ILookupNormalizer lookupNormalizer;
        private readonly IdentityErrorDescriber describer;
        private readonly ILogger<GalviZaRoleManager> logger;

        public GalviZaRoleManagerFactory(IEnumerable<IRoleValidator<GalviZaRole>> roleValidators, ILookupNormalizer lookupNormalizer,
        IdentityErrorDescriber describer,
        ILogger<GalviZaRoleManager> logger)
        {
            this.roleValidators = roleValidators;
            this.lookupNormalizer = lookupNormalizer;
            this.describer = describer;
            this.logger = logger;
        }

        /// <summary>
        /// Returns a role manager using the passed in DbContext
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public IRoleManager Create(GalviZaDbContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            // Setting AutoSaveChanges to false stops the store from calling SaveChanges after each
            // operation.
            GalviZaRoleStore galviZaRoleStore = new GalviZaRoleStore(context, null)
            {
                AutoSaveChanges = false,
            };
            return new GalviZaRoleManager(galviZaRoleStore, roleValidators, lookupNormalizer, describer, logger);
        }
    }
}
