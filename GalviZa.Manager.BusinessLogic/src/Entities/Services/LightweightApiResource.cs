namespace GalviZa.Manager.BusinessLogic.Entities.Services;

/// <summary>
/// Summary row. Id is a string here, unlike the int Id of LightweightScope.
/// </summary>
public abstract class LightweightApiResource
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    
    public bool IsApiResource { get; set; } // Set to true if this is an API resource, false if it's a resource
}
