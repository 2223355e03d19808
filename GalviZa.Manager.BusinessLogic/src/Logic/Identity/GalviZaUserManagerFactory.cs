/*
 * Builds a user manager bound to a given identity DbContext, reusing one set of injected Identity
 * services for every manager it creates. Create wraps the context in a new GalviZaUserStore set up
 * for admin use. It passes that store, the stored services and the admin configuration to a new
 * GalviZaUserManager, so each call yields an independent manager and store over the caller's
 * context.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using System.Collections.Generic;
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class GalviZaUserManagerFactory : IUserManagerFactory
    {
        private readonly IOptions<IdentityOptions> options;
        private readonly IAdminUIConfiguration adminUiConfiguration;
        private readonly IPasswordHasher<GalviZaUser> passwordHasher;
        private readonly IEnumerable<IGalviZaUserValidator<GalviZaUser>> userValidators;
        private readonly IEnumerable<IPasswordValidator<GalviZaUser>> passwordValidators;
        private readonly ILookupNormalizer keyNormalizer;
        private readonly IdentityErrorDescriber errors;
        private readonly IServiceProvider services;
        /// <summary>
        /// Accepted where the manager expects ILogger&lt;UserManager&lt;GalviZaUser&gt;&gt;,
        /// because ILogger&lt;T&gt; is covariant and GalviZaUserManager derives from
        /// UserManager&lt;GalviZaUser&gt;; entries are logged under the GalviZaUserManager
        /// category.
        /// </summary>
        private readonly ILogger<GalviZaUserManager> logger;

        public GalviZaUserManagerFactory(IOptions<IdentityOptions> options,
            IAdminUIConfiguration adminUiConfiguration, IPasswordHasher<GalviZaUser> passwordHasher, IEnumerable<IGalviZaUserValidator<GalviZaUser>> userValidators, IEnumerable<IPasswordValidator<GalviZaUser>> passwordValidators, ILookupNormalizer keyNormalizer, IdentityErrorDescriber errors, IServiceProvider services, ILogger<GalviZaUserManager> logger)
        {
            this.options = options;
            this.adminUiConfiguration = adminUiConfiguration;
            this.passwordHasher = passwordHasher;
            this.userValidators = userValidators;
            this.passwordValidators = passwordValidators;
            this.keyNormalizer = keyNormalizer;
            this.errors = errors;
            this.services = services;
            this.logger = logger;
        }

        /// <summary>
        /// A null context throws ArgumentNullException before any store is built.
        /// </summary>
        public IUserManager Create(GalviZaDbContext context)
        {
            if (context is null)
            {
                throw new System.ArgumentNullException(nameof(context));
            }

            var store = new GalviZaUserStore(context);
            store.IncludeDeletedUsers = true; // We need to manipulate all users from an admin UI so we always want to see all
            store.AutoSaveChanges = false; // Changes will be saved in the unit of work

            // The returned manager reaches its DbContext through this store, so its searches and
            // its role attach and detach calls act on the context passed in.
            return new GalviZaUserManager(store, adminUiConfiguration, options, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger);
        }
    }
}
