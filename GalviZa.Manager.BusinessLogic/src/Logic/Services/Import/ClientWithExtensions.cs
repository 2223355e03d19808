/*
 * Groups a client with a SAML service provider and a WS-Federation relying party as one import
 * item; the properties are plain and unchecked.
 */
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public class ClientWithExtensions
{
    public Client Client { get; set; }
    public ISamlServiceProvider ServiceProvider { get; set; }
    public RelyingParty RelyingParty { get; set; }
}
