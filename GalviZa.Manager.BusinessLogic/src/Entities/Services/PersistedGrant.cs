/*
 * Plain data holder for one persisted grant: its key, type, subject, session and client ids,
 * description, timestamps and serialized data string, with no logic.
 */
using GalviZa.Manager.Models;
using System;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

/// <summary>
/// Internal model for PersistedGrant
/// </summary>
public class PersistedGrant
{
  public string Key { get; set; }
  public string Type { get; set; }
  public string SubjectId { get; set; }
  public string SessionId { get; set; }
  public string ClientId { get; set; }
  public string Description { get; set; }
  public DateTime CreationTime { get; set; }
  public DateTime? Expiration { get; set; }
  public DateTime? ConsumedTime { get; set; }
  public string Data { get; set; }
}
