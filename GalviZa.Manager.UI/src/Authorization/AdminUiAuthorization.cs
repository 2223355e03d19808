namespace GalviZa.Manager.Authorization;

/// <summary>
/// Whether the console signs its users in itself (AuthController, through the authority). Requests
/// reach the console's endpoints only while it does (UseMcpAuthorization); this program does.
/// </summary>
public static class AdminUiAuthorization
{
    public static bool DotnetLoginEnabled { get; set; } = true;
}
