/*
 * Holds a name ID format and an allow-create flag that defaults to true.
 */
namespace Cydetra.Saml.Models;

public class NameIdPolicy
{
    public string Format { get; set; }
    public bool AllowCreate { get; set; } = true;
}
