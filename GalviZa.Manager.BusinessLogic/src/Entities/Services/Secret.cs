/*
 * Represents a stored secret whose Type defaults to SharedSecret. ToDto can mask the value with a
 * fixed run of twenty asterisks, which hides its length too. ToClonedClientSecret copies every
 * field except Id into a new Secret.
 */
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class Secret
{
    public int Id { get; set; }
    public string Value { get; set; }
    public string Description { get; set; }
    public DateTime? Expiration { get; set; }
    public DateTime? Created { get; set; }

    public SecretDto ToDto(bool obscureSecret = false)
    {
        return new SecretDto
        {
            Id = Id,
            Description = Description,
            Expiration = Expiration,
            Type = Type,
            Value = obscureSecret ? "********************" : Value,
            Created = Created
        };
    }

    public Secret ToClonedClientSecret() => new()
    {
        Description = Description,
        Expiration = Expiration,
        Type = Type,
        Value = Value,
        Created = Created
    };

    public string Type { get; set; } = "SharedSecret";
}
