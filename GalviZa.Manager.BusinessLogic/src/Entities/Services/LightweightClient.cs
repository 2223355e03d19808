/*
 * Minimal client summary with a nullable id, client id, display name and description.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public abstract class LightweightClient
{
    public string? Id { get; set; }
    public string? ClientId { get; set; }
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
}
