namespace Cydetra.AspNetCore.Authentication.Saml2p;

/// <summary>
/// Adjusts the options of a scheme after they are configured.
/// </summary>
public interface ISamlPostConfigureOptionsAugmenter
{
    void AugmentOptions(Saml2pAuthenticationOptions options);
}
