namespace GalviZa.Manager.Api.Authorization;

/// <summary>
/// Fixed failure texts returned as authorization advice, so callers can match on these exact
/// strings.
/// </summary>
public static class AuthorizationFailureMessages
{
    /// <summary>
    /// The user is does not have all the required permission
    /// </summary>
    public const string IncorrectPermissionsMessage = "User does not have the correct permissions";

    /// <summary>
    /// A failure message for if the caller presented no authenticated identity at all.
    /// </summary>
    public const string UnauthenticatedMessage = "User is unauthenticated";

    /// <summary>
    /// A failure message for if the users JWT does not have a valid scope for the given call
    /// </summary>
    public const string InvalidScopeMessage = "User does not have a valid scope";

    /// <summary>
    /// A failure message for if the users JWT does not have a 'sub' claim
    /// </summary>
    public const string NoSubClaimMessage = "User does not have the 'sub' claim";
}
