/*
 * Loads and updates WS-Federation relying-party settings by client id, and each public method
 * opens its own unit of work from the factory and disposes it when it returns. FindByClientId
 * returns the repository's combined record: the relying party plus the client's name and
 * identifier. UpdateRelyingParty loads that record and snapshots the current settings. It then
 * overwrites five settings from the caller's object, updates and commits in one unit of work, and
 * returns both the before and after states with the client name and identifier.
 */
using System;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using Microsoft.Extensions.Logging;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class RelyingPartyService : IRelyingPartyService
{
    private readonly IUnitOfWorkFactory factory;
    private readonly ILogger<RelyingPartyService> logger;

    public RelyingPartyService(IUnitOfWorkFactory factory,
        ILogger<RelyingPartyService> logger)
    {
        this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<GetRelyingPartyResult?> FindByClientId(string? id)
    {
        // Whitespace-only ids get the same ArgumentNullException as null, so " " throws before any
        // unit of work is opened.
        if (string.IsNullOrWhiteSpace(id)) throw new ArgumentNullException(nameof(id), "Value cannot be null or whitespace.");

        using var uow = factory.Create();
        return await uow.RelyingPartyRepository.GetByClientIdWithExtendedClient(id);
    }

    public async Task<UpdateRelyingPartyResult?> UpdateRelyingParty(string? clientId, RelyingParty updatedRelyingParty)
    {
        using var uow = factory.Create();

        // Get the Relying Party from the database
        var relyingPartyWithName = await uow.RelyingPartyRepository.GetByClientIdWithExtendedClient(clientId) ?? throw new WsFedRelyingPartyNotFoundException();
        // The edits below go to this inner entity, which is also the object passed to Update and
        // returned as the new state.
        var relyingParty = relyingPartyWithName.RelyingParty;

        // Clone the Relying Party before making changes
        var oldRelyingParty = ShallowClone(relyingParty);

        // Apply the changes to the relying party
        relyingParty.TokenType = updatedRelyingParty.TokenType;
        relyingParty.SignatureAlgorithm = updatedRelyingParty.SignatureAlgorithm;
        relyingParty.DigestAlgorithm = updatedRelyingParty.DigestAlgorithm;
        relyingParty.SamlNameIdentifierFormat = updatedRelyingParty.SamlNameIdentifierFormat;
        // Realm is not among the applied fields, so the stored value is kept no matter what the
        // caller's object holds.
        relyingParty.ClaimMapping = updatedRelyingParty.ClaimMapping;

        try
        {
            // Perform the updates on the database
            await uow.RelyingPartyRepository.Update(relyingParty);
            await uow.Commit();
        }
        catch (Exception ex)
        {
            // Any failure in Update or Commit is logged with the client id and rethrown as
            // WsFedRelyingPartyUpdateFailedException without the original as inner exception, so
            // its detail exists only in the log.
            logger.LogError(ex, "Update for Relying Party for client with Id {clientId} failed", clientId);
            throw new WsFedRelyingPartyUpdateFailedException();
        }

        return new UpdateRelyingPartyResult(oldRelyingParty, relyingParty, relyingPartyWithName.Name, relyingPartyWithName.Identifier);
    }

    /// <summary>
    /// Copies six settings into a new instance, which is why the snapshot must be taken before the
    /// assignments in UpdateRelyingParty. Values are copied by reference, and the old state still
    /// differs from the new one because UpdateRelyingParty reassigns each property rather than
    /// mutating it.
    /// </summary>
    private static RelyingParty ShallowClone(RelyingParty rp)
    {
        return new RelyingParty
        {
            Realm = rp.Realm,
            TokenType = rp.TokenType,
            SignatureAlgorithm = rp.SignatureAlgorithm,
            DigestAlgorithm = rp.DigestAlgorithm,
            SamlNameIdentifierFormat = rp.SamlNameIdentifierFormat,
            ClaimMapping = rp.ClaimMapping
        };
    }
}
