/*
 * Collects database contexts, each tagged with whether it belongs to the Duende store, and returns
 * the first context of either kind in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Api.Hosting
{
    public class MigrationContextCollection
    {
        public List<MigrationContext> Contexts { get; set; } = new();

        /// <summary>
        /// Returns null when no context of the requested kind is in the list; when several match,
        /// list order decides which is returned.
        /// </summary>
        public DbContext? GetFirstDuendeDbContext() => Contexts.FirstOrDefault(ctx => ctx.IsDuende)?.DbContext;
        public DbContext? GetFirstIdentityServer4DbContext() => Contexts.FirstOrDefault(ctx => !ctx.IsDuende)?.DbContext;
    }

    public class MigrationContext
    {
        public MigrationContext(DbContext dbContext, bool isDuende)
        {
            ArgumentNullException.ThrowIfNull(dbContext);
            ArgumentNullException.ThrowIfNull(isDuende);
            DbContext = dbContext;
            IsDuende = isDuende;
        }

        public bool IsDuende { get; }
        public DbContext DbContext { get; }
    }
}
