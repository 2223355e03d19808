using System.Collections.Generic;
using System.Linq;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace Cydetra.WsFederation.EntityFramework.Mappers
{
    /// <summary>
    /// Converts between the stored relying party and the model; null maps to null.
    /// </summary>
    public static class RelyingPartyMappers
    {
        /// <summary>
        /// Two mappings with the same OriginalClaimType make this throw (dictionary keys).
        /// </summary>
        public static Models.RelyingParty ToModel(this RelyingParty entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new Models.RelyingParty
            {
                Realm = entity.Realm,
                TokenType = entity.TokenType,
                SignatureAlgorithm = entity.SignatureAlgorithm,
                DigestAlgorithm = entity.DigestAlgorithm,
                SamlNameIdentifierFormat = entity.SamlNameIdentifierFormat,
                ClaimMapping = entity.ClaimMapping?.ToDictionary(x => x.OriginalClaimType, x => x.NewClaimType)
                               ?? new Dictionary<string, string>()
            };
        }

        /// <summary>
        /// Gives a new, unsaved entity: no Id, fresh claim mapping rows.
        /// </summary>
        public static RelyingParty ToEntity(this Models.RelyingParty model)
        {
            if (model == null)
            {
                return null;
            }

            return new RelyingParty
            {
                Realm = model.Realm,
                TokenType = model.TokenType,
                SignatureAlgorithm = model.SignatureAlgorithm,
                DigestAlgorithm = model.DigestAlgorithm,
                SamlNameIdentifierFormat = model.SamlNameIdentifierFormat,
                ClaimMapping = model.ClaimMapping?.Select(x => new WsFederationClaimMap
                {
                    OriginalClaimType = x.Key,
                    NewClaimType = x.Value
                }).ToList() ?? new List<WsFederationClaimMap>()
            };
        }
    }
}
