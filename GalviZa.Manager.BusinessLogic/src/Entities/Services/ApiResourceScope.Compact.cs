/*
 * Links one scope name to an API resource through its numeric ApiResourceId.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class ApiResourceScope
{
    public int Id { get; set; }
    public string Scope { get; set; }
    
    public int ApiResourceId { get; set; }
}
