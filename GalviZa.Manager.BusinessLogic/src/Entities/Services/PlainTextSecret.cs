/*
 * Holds a secret with its value in clear text and an explicit Type. ToDto copies every field
 * except Id into a new SecretDto, so Id is not carried over.
 */
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class PlainTextSecret
{
    public int Id { get; set; }
    public string Type { get; set; }
    public string Value { get; set; }
    public string Description { get; set; }
    public DateTime? Expiration { get; set; }
    public DateTime? Created { get; set; }

    public SecretDto ToDto()
    {
        return new SecretDto
        {
            Type = Type,
            Value = Value,
            Description = Description,
            Expiration = Expiration,
            Created = Created
        };
    }
}
