/*
 * Links one scope string to an API resource by its integer id.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class ApiResourceScope
{
    public int Id { get; set; }

    public string Scope { get; set; }

    public int ApiResourceId { get; set; }
}
