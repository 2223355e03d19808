using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity;
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    /// <summary>
    /// One identity context shared by a user manager, a role manager and the claim type
    /// repository; their changes are saved together by Commit.
    /// </summary>
    public class IdentityUnitOfWork : IIdentityUnitOfWork
    {
        private readonly GalviZaDbContext context;

        public IdentityUnitOfWork(IUserManagerFactory userManagerFactory, IRoleManagerFactory roleManagerFactory, DbContextOptions<GalviZaDbContext> dbContextOptions, ILookupNormalizer normalizer)
        {
            context = new GalviZaDbContext(dbContextOptions);
            UserManager = userManagerFactory.Create(context);
            RoleManager = roleManagerFactory.Create(context);
            ClaimTypeRepository = new GalviZaClaimTypeRepository(context, normalizer);
        }

        public IUserManager UserManager { get; }

        public IRoleManager RoleManager { get; }

        public IGalviZaClaimTypeRepository ClaimTypeRepository { get; }

        public Task Commit() => context.SaveChangesAsync();

        public void Dispose() => context.Dispose();
    }
}
