/*
 * Maps WS-Federation relying party entities to DTOs and back. It copies the realm, token type,
 * signature and digest algorithms and the name identifier format. Claim mappings are converted
 * between a list of original and new claim type pairs and a dictionary keyed by the original type.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.Models;
using Cydetra.WsFederation.EntityFramework.Entities;
using System.Collections.Generic;
using System.Linq;

namespace GalviZa.Manager.Mappers
{
    public class WsFedRelyingPartyMapper : IWsFedRelyingPartyMapper
    {
        public WsFedRelyingPartyDto Map(RelyingParty input)
        {
            var model = new WsFedRelyingPartyDto
            {
                Realm = input.Realm,
                TokenType = input.TokenType,
                SignatureAlgorithm = input.SignatureAlgorithm,
                DigestAlgorithm = input.DigestAlgorithm,
                SamlNameIdentifierFormat = input.SamlNameIdentifierFormat,
                ClaimMappings = input.ClaimMapping?.ToDictionary(x => x.OriginalClaimType, x => x.NewClaimType) ?? new Dictionary<string, string>()
            };

            return model;
        }

        public RelyingParty Map(WsFedRelyingPartyDto input)
        {
            var claimsMapping = new List<WsFederationClaimMap>();
            // There is no null check here: a DTO whose ClaimMappings is null throws, while an
            // empty one gives an empty list.
            foreach (var item in input.ClaimMappings)
            {
                claimsMapping.Add(new WsFederationClaimMap
                {
                    OriginalClaimType = item.Key,
                    NewClaimType = item.Value
                });
            }

            // Only these fields are set on the new entity, so its keys and any other columns keep
            // their default values.
            var entity = new RelyingParty
            {
                Realm = input.Realm,
                TokenType = input.TokenType,
                SignatureAlgorithm = input.SignatureAlgorithm,
                DigestAlgorithm = input.DigestAlgorithm,
                SamlNameIdentifierFormat = input.SamlNameIdentifierFormat,
                ClaimMapping = claimsMapping
            };

            return entity;
        }
    }
}
