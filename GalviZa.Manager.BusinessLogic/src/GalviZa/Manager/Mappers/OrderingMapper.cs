using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Cydetra.CustomIdentity.Models;
using ValidationException = GalviZa.Manager.BusinessLogic.Entities.Exceptions.ValidationException;

namespace GalviZa.Manager.Mappers
{
    /// <summary>
    /// Reads the sort and field names of the list queries ("name asc", "name desc", "description",
    /// or "name" and "-name" as the MCP role tool sends them). A name is matched, ignoring case,
    /// against the member's display name or the member itself, with "asc"/"desc" standing for
    /// Ascending/Descending and a leading "-" for "desc"; anything else is a ValidationException.
    /// </summary>
    public static class OrderingMapper
    {
        public static ClaimTypeOrderBy ToClaimTypeOrder(string sort) => Parse<ClaimTypeOrderBy>(sort);

        public static RoleOrderBy ToRoleOrder(string sort) => Parse<RoleOrderBy>(sort);

        public static RoleFields ToRoleField(string field) => Parse<RoleFields>(field);

        private static T Parse<T>(string value) where T : struct, Enum
        {
            var text = value?.Trim() ?? string.Empty;
            if (text.StartsWith('-'))
            {
                text = text[1..] + " desc";
            }

            var byDisplayName = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => string.Equals(f.GetCustomAttribute<DisplayAttribute>()?.Name, text, StringComparison.OrdinalIgnoreCase));
            if (byDisplayName != null)
            {
                return (T)byDisplayName.GetValue(null);
            }

            var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(word => word.ToLowerInvariant() switch
            {
                "asc" => "Ascending",
                "desc" => "Descending",
                _ => word
            });
            var name = string.Concat(words);
            if (name.Length > 0 && !char.IsDigit(name[0]) && Enum.TryParse(name, true, out T result))
            {
                return result;
            }

            throw new ValidationException($"Invalid ordering or field received: '{value}'");
        }
    }
}
