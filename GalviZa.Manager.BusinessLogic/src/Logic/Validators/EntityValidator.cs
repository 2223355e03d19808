using System.ComponentModel.DataAnnotations;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Validators
{
	/// <summary>
	/// Checks an entity against the rules its properties declare ([Required], [MaxLength], [Range]):
	/// every broken rule is one error, named after the property.
	/// </summary>
	public abstract class EntityValidator<T> : IValidator<T>
	{
		public Task<IdentityResult> Validate(T input)
		{
			// A null entity yields one error coded with the type name, for example "Client is
			// required".
			if (input == null)
			{
				return Task.FromResult(IdentityResult.Failed(new IdentityError { Code = typeof(T).Name, Description = $"{typeof(T).Name} is required" }));
			}

			var results = new List<ValidationResult>();
			// validateAllProperties must be true, or only [Required] would be checked and
			// [MaxLength] and [Range] skipped.
			if (Validator.TryValidateObject(input, new ValidationContext(input), results, validateAllProperties: true))
			{
				return Task.FromResult(IdentityResult.Success);
			}

			// A result naming no member is coded with the type name instead.
			return Task.FromResult(IdentityResult.Failed(results
				.Select(x => new IdentityError { Code = x.MemberNames.FirstOrDefault() ?? typeof(T).Name, Description = x.ErrorMessage })
				.ToArray()));
		}
	}

	public class ClientValidator : EntityValidator<Entities.Services.Client>
	{
	}

	public class ApiResourceValidator : EntityValidator<Entities.Services.ApiResource>
	{
	}

	public class IdentityResourceValidator : EntityValidator<Entities.Services.IdentityResource>
	{
	}
}
