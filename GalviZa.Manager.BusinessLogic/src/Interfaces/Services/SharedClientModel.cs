/*
 * Data carrier for a client's id, name, type, allowed scopes and secrets. It has no behaviour of
 * its own.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

public class SharedClientModel
{
    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public string ClientType { get; set; }

    public string[] AllowedScopes { get; set; }

    public string[] Secrets { get; set; }
}
