using System;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

/// <summary>
/// Internal model for a server-side session
/// </summary>
public class ServerSideSession : IAuthorizationResource
{
  /// <summary>
  /// Gets the session id.
  /// </summary>
  /// <value>The session id.</value>
  public string SessionId { get; set; }

  /// <summary>
  /// Gets the subject id.
  /// </summary>
  /// <value>The subject id.</value>
  public string SubjectId { get; set; }

  /// <summary>
  /// Gets the identity provider.
  /// </summary>
  /// <value>The scheme.</value>
  public string Scheme { get; set; }

  /// <summary>
  /// Gets the session's display name (if any).
  /// </summary>
  /// <value>The display name.</value>
  public string DisplayName { get; set; }

  /// <summary>
  /// Gets the created.
  /// </summary>
  /// <value>The created.</value>
  public DateTime Created { get; set; }

  /// <summary>
  /// Gets the expires.
  /// </summary>
  /// <value>The expires.</value>
  public DateTime? Expires { get; set; }

  /// <summary>
  /// Gets the renewed.
  /// </summary>
  /// <value>The renewed.</value>
  public DateTime Renewed { get; set; }

  /// <inheritdoc/>
  public string ResourceType { get; }

  /// <inheritdoc/>
  public string ResourceIdentifier => default;


  /// <summary>
  /// Converts a session to its DTO.
  /// </summary>
  /// <param name="session"></param>
  /// <returns></returns>
  public static ServerSideSessionDto ToDto(ServerSideSession session)
    => new ServerSideSessionDto()
    {
      SessionId = session.SessionId,
      Scheme = session.Scheme,
      Created = session.Created,
      Expires = session.Expires,
      Renewed = session.Renewed,
      User = new ServerSideSessionUserDto()
      {
        Identifier = session.SubjectId,
        Name = session.DisplayName
      }
    };

}
