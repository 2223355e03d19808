using System.Collections.Generic;
using GalviZa.Manager.Models;
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

/// <summary>
/// Entity based on Duende api scope
/// </summary>
public class DuendeScope : Scope
{
  /// <summary>
  /// Initializes a new instance with Duende's defaults
  /// </summary>
  public DuendeScope() : base()
  {
    // The default values come from Duende's ApiScope model. A null UserClaims or Properties is
    // replaced with an empty collection, so neither is ever null after construction.
    var obj = new global::Duende.IdentityServer.Models.ApiScope();

    Name = obj.Name;
    DisplayName = obj.DisplayName;
    Description = obj.Description;
    Required = obj.Required;
    Emphasize = obj.Emphasize;
    ShowInDiscoveryDocument = obj.ShowInDiscoveryDocument;
    UserClaims = obj.UserClaims is not null ? obj.UserClaims : new List<string>();
    Properties = obj.Properties is not null ? obj.Properties : new Dictionary<string, string>();

  }

  
}
