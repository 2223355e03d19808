/*
 * Lightweight client seeded from a fresh Duende Client: its client id, its client name as
 * DisplayName, and its description, with an empty Id.
 */
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class DuendeLightweightClient: LightweightClient
{
    public DuendeLightweightClient()
    {
        var c = new global::Duende.IdentityServer.Models.Client();
        
        Id = string.Empty; 
        ClientId = c.ClientId; ; 
        DisplayName = c.ClientName; ; 
        Description = c.Description; ; 
            
        
    }
}
