/*
 * Collects error message strings from Identity results or MVC model state into one list, and
 * returns null instead of an empty object when there is nothing to report.
 */
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace GalviZa.Manager.Models
{
    public class ErrorDto
    {
        public List<string> Errors { get; set; }

        public static ErrorDto FromIdentityResult(IdentityResult result)
        {
            if (result?.Errors == null || !result.Errors.Any())
            {
                return null;
            }

            return new ErrorDto
            {
                Errors = result.Errors.Select(x => x.Description).ToList(),
            };
        }

        public static ErrorDto FromModelState(ModelStateDictionary result)
        {
            // Null is returned for a missing or empty dictionary, or for one whose entries all
            // lack values.
            if (result == null || !result.Any() || result.All(x => x.Value == null))
            {
                return null;
            }

            return new ErrorDto
            {
                Errors = result.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage).ToList(),
            };
        }
    }
}
