/*
 * Joins each IdentityError's Description with a comma and no space, in sequence order; an empty
 * sequence gives an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Extensions
{
    public static class ErrorHandlingExtensions
    {
        public static string ConvertToString(this IEnumerable<IdentityError> errors)
        {
            return string.Join(',', errors.Select(error => error.Description));
        }
    }
}
