namespace GalviZa.Manager.Models;

/// <summary>
/// User details stored with a server side session. Both fields may be null.
/// </summary>
public class ServerSideSessionUserDto
{
    /// <summary>
    /// Gets the identifier.
    /// </summary>
    public string? Identifier { get; set; }

    /// <summary>
    /// Gets the name.
    /// </summary>
    public string? Name { get; set; }
}
