/*
 * Holds the result of a relying party update: the entity before and after, plus the client's name
 * and id. The constructor checks its arguments in parameter order and throws ArgumentNullException
 * naming the first null one. The public setters do no such check.
 */
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class UpdateRelyingPartyResult
{
    public RelyingParty OldRelyingParty { get; set; }
    public RelyingParty NewRelyingParty { get; set; }
    public string ClientName { get; set; }
    public string ClientId { get; set; }

    public UpdateRelyingPartyResult(RelyingParty oldRelyingParty, RelyingParty newRelyingParty, string clientName, string clientId)
    {
        OldRelyingParty = oldRelyingParty ?? throw new ArgumentNullException(nameof(oldRelyingParty));
        NewRelyingParty = newRelyingParty ?? throw new ArgumentNullException(nameof(newRelyingParty));
        ClientName = clientName ?? throw new ArgumentNullException(nameof(clientName));
        ClientId = clientId ?? throw new ArgumentNullException(nameof(clientId));
    }
}
