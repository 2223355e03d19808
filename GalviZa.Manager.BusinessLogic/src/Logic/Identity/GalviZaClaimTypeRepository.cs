/*
 * Gives data access to claim type records through the ClaimTypes set of the injected
 * GalviZaDbContext. Add, BulkAdd, Delete and Update only stage changes in the context's change
 * tracker. Nothing here calls SaveChanges, so the caller must save the same context before those
 * changes reach the database. Name lookups compare against the stored NormalizedName using the
 * injected ILookupNormalizer, while GetRangeNames matches the raw Name. Some queries eager-load
 * AllowedValues and others do not, as noted on each.
 */
using GalviZa.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    /// <summary>
    /// ClaimType repository
    /// </summary>
    public class GalviZaClaimTypeRepository : IGalviZaClaimTypeRepository
    {
        private readonly GalviZaDbContext context;
        private readonly ILookupNormalizer normalizer;

        public GalviZaClaimTypeRepository(GalviZaDbContext context, ILookupNormalizer normalizer)
        {
            // Both dependencies are required, so a null fails at construction rather than on the
            // first query.
            this.context = context ?? throw new ArgumentNullException(nameof(context));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        }

        /// <summary>
        /// Gets reserved claim types
        /// </summary>
        public Task<List<GalviZaClaimType>> GetReservedClaimTypes()
        {
            // Reserved types are returned without AllowedValues, so that collection is not loaded
            // on these results.
            return context.ClaimTypes.Where(x => x.Reserved)
                .ToListAsync();
        }

        /// <summary>
        /// Add
        /// </summary>
        public async Task Add(GalviZaClaimType entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            // Marks the entity as Added; its row is inserted on the next SaveChanges of this
            // context.
            await context.ClaimTypes.AddAsync(entity);
        }

        /// <summary>
        /// BulkAdd
        /// </summary>
        public async Task BulkAdd(List<GalviZaClaimType> claimTypeList)
        {
            if (claimTypeList == null)
            {
                throw new ArgumentNullException(nameof(claimTypeList));
            }
            // An empty list stages nothing and does not throw.
            await context.ClaimTypes.AddRangeAsync(claimTypeList);
        }

        /// <summary>
        /// Delete
        /// </summary>
        public Task Delete(GalviZaClaimType entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            // Remove marks the entry Deleted synchronously, so the returned task has already
            // completed.
            return Task.FromResult(context.ClaimTypes.Remove(entity));
        }

        /// <summary>
        /// GetAll
        /// </summary>
        public async Task<IEnumerable<GalviZaClaimType>> GetAll()
        {
            // Loads every claim type with its AllowedValues in one query, so the whole table is
            // materialized.
            var list = await context.ClaimTypes.Include(type => type.AllowedValues).ToListAsync();
            return list;
        }

        /// <summary>
        /// GetByKey
        /// </summary>
        public Task<GalviZaClaimType> GetByKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(key));
            }
            // The key is matched against Id exactly, and the result is null when no row matches.
            return context.ClaimTypes.Include(claimType => claimType.AllowedValues).FirstOrDefaultAsync(x => x.Id == key);
        }

        /// <summary>
        /// GetByName
        /// </summary>
        public Task<GalviZaClaimType> GetByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));
            }
            // Both sides are in normalized form, so "email" and "Email" find the same record
            // whenever the normalizer maps them to one value. The result is null when nothing
            // matches.
            return context.ClaimTypes.Include(claimType => claimType.AllowedValues).FirstOrDefaultAsync(x => x.NormalizedName == normalizer.NormalizeName(name));
        }

        /// <summary>
        /// GetContainsName
        /// </summary>
        public Task<List<GalviZaClaimType>> GetContainsName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));
            }
            // This is a substring match on normalized names. With an upper-casing normalizer,
            // "adm" becomes "ADM" and matches a stored "ADMIN".
            return context.ClaimTypes.Include(claimType => claimType.AllowedValues).Where(x => x.NormalizedName.Contains(normalizer.NormalizeName(name))).ToListAsync();
        }

        /// <summary>
        /// GetUserEditableClaimTypes
        /// </summary>
        public Task<List<GalviZaClaimType>> GetUserEditableClaimTypes()
        {
            return context.ClaimTypes.Include(claimType => claimType.AllowedValues).Where(x => x.UserEditable).ToListAsync();
        }

        /// <summary>
        /// GetRequiredClaimTypes
        /// </summary>
        public Task<List<GalviZaClaimType>> GetRequiredClaimTypes()
        {
            // As in GetReservedClaimTypes, AllowedValues are not loaded here.
            return context.ClaimTypes.Where(x => x.Required).ToListAsync();
        }

        /// <summary>
        /// Update
        /// </summary>
        public Task Update(GalviZaClaimType entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            // Attach starts tracking a detached entity, so the stamp change and the Update below
            // apply to that tracked instance.
            context.ClaimTypes.Attach(entity);
            // Every update gives the record a fresh ConcurrencyStamp value.
            entity.ConcurrencyStamp = Guid.NewGuid().ToString();
            context.ClaimTypes.Update(entity);
            return Task.FromResult(context.ClaimTypes.Update(entity));
        }

        /// <summary>
        /// GetRangeNames
        /// </summary>
        public Task<List<GalviZaClaimType>> GetRangeNames(IEnumerable<string> claimTypeNames)
        {
            if (claimTypeNames == null)
            {
                throw new ArgumentNullException();
            }
            // Matches on Name rather than NormalizedName, unlike GetByName. An empty sequence of
            // names yields an empty list.
            return context.ClaimTypes.Where(claimType => claimTypeNames.Contains(claimType.Name)).ToListAsync();
        }


        /// <summary>
        /// Count
        /// </summary>
        public Task<int> Count()
        {
            // The count is taken in the database, so entities only staged as Added in this context
            // are not counted until saved.
            return context.ClaimTypes.CountAsync();
        }
    }
}
