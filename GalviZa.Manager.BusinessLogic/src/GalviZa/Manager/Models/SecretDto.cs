/*
 * Carries one secret's id, type, value, description and optional expiry and creation times; the
 * parameterless constructor leaves every property at its default for object initializers, while
 * the other sets all six at once.
 */
using System;

namespace GalviZa.Manager.Models
{
    public class SecretDto
    {
        public SecretDto()
        {
        }

        public SecretDto(int id, string type, string value, string description, DateTime? expiration, DateTime? created)
        {
            Id = id;
            Type = type;
            Value = value;
            Description = description;
            Expiration = expiration;
            Created = created;
        }

        public int Id { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }

        public string Description { get; set; }

        public DateTime? Expiration { get; set; }

        public DateTime? Created { get; set; }
    }
}
