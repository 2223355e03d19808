using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Generators;

/// <summary>
/// What the SSO endpoint must do before it answers: send the user to login, or nothing, and the
/// assertion can be issued.
/// </summary>
public class SamlInteractionResponse
{
    public bool IsLogin { get; set; }
}

/// <summary>
/// Decides whether a validated AuthnRequest needs the user to sign in.
/// </summary>
public interface ISamlSingleSignOnInteractionGenerator
{
    Task<SamlInteractionResponse> ProcessInteraction(ValidatedSamlMessage request);
}

/// <summary>
/// The host-agnostic part of the decision; the host says whether its user is active.
/// </summary>
public abstract class SamlBaseSingleSignOnInteractionGenerator : ISamlSingleSignOnInteractionGenerator
{
    private readonly IHttpContextAccessor accessor;
    private readonly SamlIdpOptions options;
    private readonly ILogger<ISamlSingleSignOnInteractionGenerator> logger;

    protected SamlBaseSingleSignOnInteractionGenerator(IHttpContextAccessor accessor, SamlIdpOptions options, ILogger<ISamlSingleSignOnInteractionGenerator> logger)
    {
        this.accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>Whether the host still counts the signed-in subject as active for this client.</summary>
    protected abstract Task<bool> IsActiveUser(ClaimsPrincipal subject, SamlClient client);

    public virtual async Task<SamlInteractionResponse> ProcessInteraction(ValidatedSamlMessage request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // The request's subject is the one validation saw; without it, the current request's user.
        var subject = request.Subject ?? accessor.HttpContext?.User;
        if (!subject.IsAuthenticated())
        {
            logger.LogInformation("Showing login: User is not authenticated");
            return new SamlInteractionResponse { IsLogin = true };
        }

        if (!await IsActiveUser(subject, request.Client))
        {
            logger.LogInformation("Showing login: User is not active");
            return new SamlInteractionResponse { IsLogin = true };
        }

        return new SamlInteractionResponse();
    }
}
