/*
 * Hands out identity units of work, each built from the same user and role manager factories,
 * DbContext options and lookup normalizer.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity;
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class IdentityUnitOfWorkFactory : IIdentityUnitOfWorkFactory
    {
        private readonly IUserManagerFactory userManagerFactory;
        private readonly IRoleManagerFactory roleManagerFactory;
        private readonly DbContextOptions<GalviZaDbContext> dbContextOptions;
        private readonly ILookupNormalizer normalizer;

        /// <summary>
        /// Every dependency is checked here, so a missing registration fails when the factory is
        /// constructed rather than on the first Create call.
        /// </summary>
        public IdentityUnitOfWorkFactory(IUserManagerFactory userManagerFactory, IRoleManagerFactory roleManagerFactory, DbContextOptions<GalviZaDbContext> dbContextOptions, ILookupNormalizer normalizer)
        {
            this.userManagerFactory = userManagerFactory ?? throw new ArgumentNullException(nameof(userManagerFactory));
            this.roleManagerFactory = roleManagerFactory ?? throw new ArgumentNullException(nameof(roleManagerFactory));
            this.dbContextOptions = dbContextOptions ?? throw new ArgumentNullException(nameof(dbContextOptions));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        }

        /// <summary>
        /// Each call returns a new IdentityUnitOfWork; nothing is cached or shared between calls
        /// except the injected dependencies.
        /// </summary>
        public IIdentityUnitOfWork Create()
        {
            return new IdentityUnitOfWork(userManagerFactory, roleManagerFactory, dbContextOptions, normalizer);
        }
    }
}
