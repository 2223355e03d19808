namespace GalviZa.Manager.Authorization
{
    /// <summary>
    /// How the console signs its users in. The program signs them in itself (AuthController's
    /// OpenID Connect challenge and cookie), so the MCP authorization middleware hands requests on.
    /// </summary>
    public static class AdminUiAuthorization
    {
        public static bool DotnetLoginEnabled { get; } = true;
    }
}
