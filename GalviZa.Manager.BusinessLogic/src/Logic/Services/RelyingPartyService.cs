/*
 * Reads and updates the WS-Federation relying-party settings attached to a client, with each call
 * in its own unit of work. UpdateRelyingParty loads the stored party together with the client's
 * name and identifier and snapshots its current values. It then overwrites five token and claim
 * settings from the supplied entity and commits. It returns both the snapshot and the updated
 * entity. Lookup and save failures surface as domain exceptions, and save errors are logged first.
 */
using System;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using Microsoft.Extensions.Logging;
using Cydetra.WsFederation.EntityFramework.Entities;
using RelyingPartyEntity = Cydetra.WsFederation.EntityFramework.Entities.RelyingParty;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public class RelyingPartyService : IRelyingPartyService
    {
        private readonly IUnitOfWorkFactory factory;
        private readonly ILogger<RelyingPartyService> logger;

        public RelyingPartyService(IUnitOfWorkFactory factory, ILogger<RelyingPartyService> logger)
        {
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<GetRelyingPartyResult> FindByClientDbId(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                // Whitespace also raises ArgumentNullException here, not ArgumentException.
                throw new ArgumentNullException(nameof(id), "Value cannot be null or whitespace.");
            }

            using var uow = factory.Create();
            return await uow.RelyingPartyRepository.GetByClientIdWithExtendedClient(id);
        }

        public async Task<UpdateRelyingPartyResult> UpdateRelyingParty(string clientId, RelyingPartyEntity updatedRelyingParty)
        {
            using var uow = factory.Create();
            // This is the same lookup as FindByClientDbId, but a missing client ends in
            // WsFedRelyingPartyNotFoundException instead of a null result.
            var relyingPartyWithName = await uow.RelyingPartyRepository.GetByClientIdWithExtendedClient(clientId);
            if (relyingPartyWithName == null)
            {
                throw new WsFedRelyingPartyNotFoundException();
            }
            // The ! operator asserts, without any runtime check, that a found result carries a
            // relying party.
            var existingRelyingParty = relyingPartyWithName.RelyingParty!;
            // The snapshot is taken before the assignments below, so it keeps the values as they
            // were stored.
            var oldRelyingParty = ShallowClone(existingRelyingParty);

            // Only these five settings come from updatedRelyingParty; Realm and any other stored
            // properties keep their values.
            existingRelyingParty.TokenType = updatedRelyingParty.TokenType;
            existingRelyingParty.SignatureAlgorithm = updatedRelyingParty.SignatureAlgorithm;
            existingRelyingParty.DigestAlgorithm = updatedRelyingParty.DigestAlgorithm;
            existingRelyingParty.SamlNameIdentifierFormat = updatedRelyingParty.SamlNameIdentifierFormat;
            existingRelyingParty.ClaimMapping = updatedRelyingParty.ClaimMapping;
            try
            {
                await uow.RelyingPartyRepository.Update(existingRelyingParty);
                await uow.Commit();
            }
            catch (Exception ex)
            {
                // The exception and client id go to the log, and the caller receives only
                // WsFedRelyingPartyUpdateFailedException.
                logger.LogError(ex, $"Update for Relying Party for client with Id {clientId} failed");
                throw new WsFedRelyingPartyUpdateFailedException();
            }
            // Name and Identifier come from the lookup result, not from the relying-party entity.
            return new UpdateRelyingPartyResult(oldRelyingParty, existingRelyingParty, relyingPartyWithName.Name, relyingPartyWithName.Identifier);
        }

        /// <summary>
        /// Builds a new entity holding Realm and the five fields that the update overwrites. Each
        /// value is assigned as is, and no other property is set.
        /// </summary>
        private static RelyingPartyEntity ShallowClone(RelyingPartyEntity rp)
        {
            return new RelyingPartyEntity
            {
                Realm = rp.Realm,
                TokenType = rp.TokenType,
                SignatureAlgorithm = rp.SignatureAlgorithm,
                DigestAlgorithm = rp.DigestAlgorithm,
                SamlNameIdentifierFormat = rp.SamlNameIdentifierFormat,
                ClaimMapping = rp.ClaimMapping,
            };
        }
    }
}
