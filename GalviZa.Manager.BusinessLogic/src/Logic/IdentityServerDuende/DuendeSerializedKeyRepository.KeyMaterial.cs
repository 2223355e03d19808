/*
 * Reads and deletes key records stored in a Duende IdentityServer persisted-grant database
 * context, turning each entity into a SerializedKey through ToDuendeService. Lookups match on Id,
 * and a null or empty id is rejected with ArgumentNullException.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Duende.IdentityServer.EntityFramework.DbContexts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende
{
	public class DuendeSerializedKeyRepository : ISerializedKeyRepository
	{
		/// <summary>
		/// The injected context is shared by all three methods; the constructor refuses null.
		/// </summary>
		private PersistedGrantDbContext context;

		public DuendeSerializedKeyRepository(PersistedGrantDbContext context)
		{
			this.context = context ?? throw new ArgumentNullException(nameof(context));
		}

		public async Task<IdentityResult> Delete(String id)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			var existingKeyMaterial = await context.Keys.FirstOrDefaultAsync(x => x.Id == id);

			// A missing key is not treated as an error: Success is still returned, so deleting the
			// same id twice gives the same result.
			if (existingKeyMaterial != null)
			{
				context.Keys.Remove(existingKeyMaterial);
			}

			return IdentityResult.Success;
		}

		public async Task<IEnumerable<SerializedKey>> GetAll()
		{
			// Loads every key row at once and then maps each one; an empty table yields an empty
			// list.
			var keys = await context.Keys.ToListAsync();
			var resultKeys = new List<SerializedKey>();
			foreach (var key in keys)
			{
				resultKeys.Add(key.ToDuendeService());
			}

			return resultKeys;
		}

		public async Task<SerializedKey> GetById(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			var existingKeyMaterial = await context.Keys.FirstOrDefaultAsync(x => x.Id == id);
			// An unknown id returns null rather than throwing, unlike a null or empty id.
			if (existingKeyMaterial == null)
			{
				return null;
			}

			return existingKeyMaterial.ToDuendeService();
		}
	}
}
