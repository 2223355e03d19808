/*
 * Carries the input for creating a secret. It has an empty constructor for object initialisers and
 * serializers, and a full constructor that copies every field. Description is the only
 * nullable-annotated string.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class CreateSecretDto
{
    public CreateSecretDto()
    {
    }

    public CreateSecretDto(string type, string value, string description, DateTime? expiration, DateTime? created)
    {
        Type = type;
        Value = value;
        Description = description;
        Expiration = expiration;
        Created = created;
    }

    public string Type { get; set; }
    public string Value { get; set; }
    public string? Description { get; set; }
    public DateTime? Expiration { get; set; }
    public DateTime? Created { get; set; }
}
