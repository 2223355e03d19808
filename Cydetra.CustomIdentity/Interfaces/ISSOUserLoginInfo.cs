namespace Cydetra.CustomIdentity.Interfaces;

/// <summary>
/// An external (federated) login of a user.
/// </summary>
public interface ISSOUserLoginInfo
{
    string LoginProvider { get; set; }

    string ProviderKey { get; set; }

    string ProviderDisplayName { get; set; }
}
