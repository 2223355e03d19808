using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

/// <summary>
/// Entity based on saml ServiceProvider
/// </summary>
public class SamlClient : Client
{
  /// <summary>
  /// ctor
  /// </summary>
  public SamlClient() : base()
  {

  }

  /// <summary>
  /// Saml service provider
  /// </summary>
  public ServiceProvider ServiceProvider { get; set; }
}
