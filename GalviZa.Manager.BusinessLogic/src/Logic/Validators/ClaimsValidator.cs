/*
 * Checks that every requested claim type name matches a claim type in the store. Names are
 * compared after normalisation through the injected ILookupNormalizer. The store is obtained once
 * from the factory when the validator is built. The result is either success or a failure that
 * lists the unmatched names.
 */
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;

namespace GalviZa.Manager.BusinessLogic.Logic.Validators
{
	public class ClaimsValidator : IValidator<IList<string>>
	{
		private readonly ISSOClaimTypeStore claimTypeStore;
		private readonly ILookupNormalizer normaliser;
		 
		public ClaimsValidator(Cydetra.CustomIdentity.Interfaces.ISSOStoreFactory storeFactory,
			ILookupNormalizer normaliser)
		{
			System.ArgumentNullException.ThrowIfNull(storeFactory, nameof(storeFactory));
			System.ArgumentNullException.ThrowIfNull(normaliser, nameof(normaliser));

			this.claimTypeStore = storeFactory.CreateClaimTypeStore();
			this.normaliser = normaliser;
		}

		public async Task<IdentityResult> Validate(IList<string> claimTypes)
		{
			// A null or empty list passes without touching the store.
			if (claimTypes == null || !claimTypes.Any())
			{
				return IdentityResult.Success;
			}

			var allClaimTypes = await claimTypeStore.GetAllClaimTypes();

			// Materialises the claim types once, so the per-name search below does not enumerate
			// the store's result again.
			allClaimTypes = allClaimTypes.ToList();


			var matchingClaimTypes = new List<ISSOClaimType>();
			foreach (var claimTypeName in claimTypes)
			{
				// Both sides go through the normaliser, so names the normaliser treats as equal
				// count as a match. Duplicate requested names each match on their own.
				var matchingClaimType = allClaimTypes.FirstOrDefault
				(ct => normaliser.NormalizeName(ct.Name) == normaliser.NormalizeName(claimTypeName));

				if (matchingClaimType != null)
				{
					matchingClaimTypes.Add(matchingClaimType);
				}
			}

			// Compares matches with the requested names. Any name without a stored claim
			// type leaves the count short.
			if (matchingClaimTypes.Count != claimTypes.Count)
			{
				// For ["email","role"] with only "email" stored, the counts are 1 and 2, giving
				// "Could not find ClaimType of 'role'". Names are reported when no matched Name
				// equals them ordinally.
				return IdentityResult.Failed(claimTypes.Where(x => matchingClaimTypes.All(y => y.Name != x))
			    .Select(x => new IdentityError { Description = $"Could not find ClaimType of '{x}'" }).ToArray());

			}

			return IdentityResult.Success;
		}
	}
}
