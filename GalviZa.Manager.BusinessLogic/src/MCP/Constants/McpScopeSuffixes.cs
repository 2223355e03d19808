namespace GalviZa.Manager.BusinessLogic.MCP.Constants;

/// <summary>
/// Provides constants for MCP scope suffixes and their hierarchies.
/// </summary>
public static class McpScopeSuffixes
{
    ///<summary>
    /// The base suffix for MCP access privileges.
    /// </summary>
    public const string Access = "_access";

    /// <summary>
    /// The base suffix for user management privileges.
    /// </summary>
    public const string Users = "_users";

    /// <summary>
    /// The read-only suffix for user management privileges.
    /// </summary>
    public const string UsersRead = "_users.read";

    /// <summary>
    /// The write suffix for user management privileges.
    /// </summary>
    public const string UsersWrite = "_users.write";

    /// <summary>
    /// The delete suffix for user management privileges.
    /// </summary>
    public const string UsersDelete = "_users.delete";

    /// <summary>
    /// The base suffix for identity provider management privileges.
    /// </summary>
    public const string IdP = "_idp";

    /// <summary>
    /// The read-only suffix for identity provider management privileges.
    /// </summary>
    public const string IdPRead = "_idp.read";

    /// <summary>
    /// The write suffix for identity provider management privileges.
    /// </summary>
    public const string IdPWrite = "_idp.write";

    /// <summary>
    /// The delete suffix for identity provider management privileges.
    /// </summary>
    public const string IdPDelete = "_idp.delete";

    /// <summary>
    /// The base suffix for audit management privileges.
    /// </summary>
    public const string Audits = "_audits";
}
