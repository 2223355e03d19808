/*
 * Exception raised when a stored SAML provider yields no authentication options to map.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
	public class SamlAuthenticationOptionsNotFound : Exception
	{
		public SamlAuthenticationOptionsNotFound() : base()
		{
		}
	}
}
