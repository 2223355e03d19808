using System.Security.Claims;

namespace Cydetra.Saml.Services;

/// <summary>
/// The host's user session: the signed-in user and the service providers signed in to during it.
/// </summary>
public interface ISamlUserSessionService
{
    Task<ClaimsPrincipal> GetUser();

    Task AddServiceProvider(string serviceProviderId);

    Task<IEnumerable<string>> GetServiceProviders();
}

/// <summary>
/// A logout as the host hands it over.
/// </summary>
public interface ISamlLogoutRequest
{
    string RequestingServiceProviderId { get; }

    IEnumerable<string> ServiceProviderIds { get; }

    string SubjectId { get; }

    string SessionId { get; }
}

/// <summary>
/// Passes SAML events on to the host's event sinks.
/// </summary>
public interface ISamlEventService
{
    Task RaiseAsync(Cydetra.Saml.Events.SamlEvent evt);
}

/// <summary>
/// Resolves artifacts sent to the identity provider. The single logout endpoint is handed it;
/// no caller uses a member of it yet.
/// </summary>
public interface ISamlArtifactResolutionService
{
}

/// <summary>
/// What the host registers for <see cref="ISamlArtifactResolutionService"/>: it has no members yet.
/// </summary>
public class SamlArtifactResolutionService : ISamlArtifactResolutionService
{
}

/// <summary>
/// Builds the front-channel sign-out URLs of a logout. The single logout endpoint is handed it;
/// no caller uses a member of it yet.
/// </summary>
public interface ISamlSignOutUrlGenerationService
{
}

/// <summary>
/// What the host registers for <see cref="ISamlSignOutUrlGenerationService"/>: it has no members yet.
/// </summary>
public class SamlSignOutUrlGenerationService : ISamlSignOutUrlGenerationService
{
}
