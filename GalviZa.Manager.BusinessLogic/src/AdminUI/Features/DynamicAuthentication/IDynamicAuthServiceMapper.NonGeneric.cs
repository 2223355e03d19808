/*
 * Declares the two-way conversion between stored identity-provider entities and
 * DynamicAuthenticationModel; passing an existing entity lets an update build on the stored
 * record.
 */
using Duende.IdentityServer.EntityFramework.Entities;

namespace AdminUI.Features.DynamicAuthentication
{
	public interface IDynamicAuthServiceMapper
	{
		IdentityProvider ToIdentityProviderEntity(DynamicAuthenticationModel dynamicAuthenticationModel, IdentityProvider existingIdPEntity = null);

		DynamicAuthenticationModel ToDynamicAuthModel(IdentityProvider identityProviderEntity);
	}
}
