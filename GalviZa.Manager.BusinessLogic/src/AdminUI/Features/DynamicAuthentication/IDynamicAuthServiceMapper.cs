/*
 * Converts a DynamicAuthenticationModel to and from a provider entity of type T, optionally given
 * an existing entity.
 */
namespace AdminUI.Features.DynamicAuthentication;

public interface IDynamicAuthServiceMapper<T>
{
    T ToIdentityProviderEntity(DynamicAuthenticationModel dynamicAuthenticationModel, T? existingIdPEntity = default);
    DynamicAuthenticationModel ToDynamicAuthModel(T identityProviderEntity);
}
