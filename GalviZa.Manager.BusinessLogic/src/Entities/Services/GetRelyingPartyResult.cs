/*
 * Pairs a relying party entity with a name and identifier in a read-only object, all fixed from
 * the primary constructor parameters.
 */
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class GetRelyingPartyResult(RelyingParty relyingParty, string name, string identifier)
{
    public RelyingParty RelyingParty { get; } = relyingParty;
    public string Name { get; } = name;
    public string Identifier { get; } = identifier;
}
