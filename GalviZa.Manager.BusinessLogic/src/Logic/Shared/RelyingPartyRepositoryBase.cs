/*
 * Provides value-comparable lightweight client records and an abstract repository over a DbSet of
 * relying parties. Add, Delete and Update only change the change-tracker state of the entity and
 * return a completed success result at once; nothing reaches the database until the owning context
 * is saved elsewhere. Lookups by client id are left to derived classes, which can use AttachEntity
 * to start tracking entities they build themselves.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Cydetra.WsFederation.EntityFramework.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Shared
{
	public class LightClient : IEquatable<LightClient>
	{
		public string Id { get; set; }
		public string Name { get; set; }

		public bool Equals(LightClient other)
		{
			// Two clients are equal when both Id and Name match; a null argument is never equal.
			return other != null
				   && this.Id == other.Id
				   && this.Name == other.Name;
		}
	}

	public class LightExtendedClient : IEquatable<LightExtendedClient>
	{
		public string Id { get; set; }
		public string NormId { get; set; }
		public string NormName { get; set; }

		/// <summary>
		/// Equal only when Id, NormId and NormName all match.
		/// </summary>
		public bool Equals(LightExtendedClient other)
		{
			return other != null
				   && this.Id == other.Id
				   && this.NormId == other.NormId
				   && this.NormName == other.NormName;
		}
	}

	public class LightClientJoin : IEquatable<LightClientJoin>
	{
		public LightClient LightClient { get; set; }
		public LightExtendedClient LightExtendedClient { get; set; }

		public bool Equals(LightClientJoin other)
		{
			return other != null
				   && this.LightClient.Equals(other.LightClient)
				   && this.LightExtendedClient.Equals(other.LightExtendedClient);
		}
	}

	public abstract class RelyingPartyRepositoryBase : IRelyingPartyRepository
	{
		private readonly DbSet<RelyingParty> relyingParties;

		protected RelyingPartyRepositoryBase(DbSet<RelyingParty> relyingParties)
		{
			this.relyingParties = relyingParties ?? throw new ArgumentNullException(nameof(relyingParties));
		}

		public Task<IdentityResult> Add(RelyingParty entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			// Marks the entity as Added in the change tracker; the returned result is success
			// whatever the outcome of a later save.
			this.relyingParties.Add(entity);

			return Task.FromResult(IdentityResult.Success);
		}

		public Task<int> Count()
		{
			return relyingParties.CountAsync();
		}

		public Task<IdentityResult> Delete(RelyingParty entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			this.relyingParties.Remove(entity);

			return Task.FromResult(IdentityResult.Success);
		}

		public async Task<IEnumerable<RelyingParty>> GetAll()
		{
			// Eagerly loads ClaimMapping for each relying party so callers get the mappings
			// without a second query.
			return await relyingParties.Include(x => x.ClaimMapping).ToListAsync();
		}

		public abstract Task<RelyingParty> GetByClientId(string clientId);

		public abstract Task<IEnumerable<RelyingParty>> GetClientsById(IEnumerable<string> clientIds);

		public abstract Task<GetRelyingPartyResult> GetByClientIdWithExtendedClient(string clientId);

		public Task<IdentityResult> Update(RelyingParty entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			// Attach starts tracking the entity if it is detached, then Update marks it and its
			// properties Modified so the next save writes every column.
			this.relyingParties.Attach(entity);
			this.relyingParties.Update(entity);

			return Task.FromResult(IdentityResult.Success);
		}

		protected void AttachEntity(RelyingParty entity)
		{
			this.relyingParties.Attach(entity);
		}
	}
}
