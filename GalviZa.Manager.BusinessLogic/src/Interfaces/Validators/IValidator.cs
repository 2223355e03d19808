/*
 * Generic async validator; T is contravariant, so a validator of a base type also accepts derived
 * types.
 */
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Validators;

public interface IValidator<in T>
{
    Task<IdentityResult> Validate(T input);
}
