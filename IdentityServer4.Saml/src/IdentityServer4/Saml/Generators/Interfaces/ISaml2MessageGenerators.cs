namespace IdentityServer4.Saml.Generators.Interfaces
{
    /// <summary>Builds the AuthnRequest a service provider sends.</summary>
    public interface ISaml2SingleSignOnRequestGenerator : ISaml2RequestGenerator
    {
    }

    /// <summary>Builds the LogoutRequest a service provider sends.</summary>
    public interface ISaml2SingleLogoutRequestGenerator : ISaml2RequestGenerator
    {
    }

    /// <summary>Builds the identity provider's Response (the assertion) to an AuthnRequest.</summary>
    public interface ISaml2SingleSignOnResponseGenerator : ISaml2ResponseGenerator
    {
    }

    /// <summary>Builds the identity provider's LogoutResponse to a LogoutRequest.</summary>
    public interface ISaml2SingleLogoutResponseGenerator : ISaml2ResponseGenerator
    {
    }
}
