/*
 * Converts between DynamicAuthenticationModel and identity server provider models for SAML
 * providers, in both directions, through the SAML dynamic provider wrapper. ToSamlProvider builds
 * or updates a provider from the model, copying only the fields the model supplies so that stored
 * values survive partial updates. FromSamlProviderToDynamicAuthModel reads a stored provider's
 * SAML options back into a model and describes its certificates rather than returning them. Both
 * methods reject providers whose type is not SAML with ArgumentException.
 */
using Duende.IdentityServer.Models;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using GalviZa.Manager.Models.SAML;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders;
using System;
using Constants = GalviZa.Manager.BusinessLogic.Constants;

namespace AdminUI.Features.DynamicAuthentication
{
	public class SamlDynamicAuthServiceMapper
	{
		/// <summary>
		/// On create this starts from empty options; on update it wraps existingIdP and edits that
		/// provider's current options. Scheme, DisplayName and Enabled are always overwritten from
		/// the model.
		/// </summary>
		internal IdentityProvider ToSamlProvider(DynamicAuthenticationModel dynamicAuthModel, IdentityProvider existingIdP = null)
		{
			if (dynamicAuthModel.Type != DynamicAuthenticationType.SAML)
			{
				throw new ArgumentException($"{typeof(DynamicAuthenticationDto)} is not Saml2p provider");
			}

			var idp = new SamlDynamicIdentityProvider();
			var samlAuthenticationOptions = new Cydetra.AspNetCore.Authentication.Saml2p.Saml2pAuthenticationOptions();

			if (existingIdP != null)
			{
				// We are updating, let's get the existing info
				idp = new SamlDynamicIdentityProvider(existingIdP);
				samlAuthenticationOptions = idp.SamlAuthenticationOptions;
			}

			idp.Scheme = dynamicAuthModel.Scheme;
			idp.DisplayName = dynamicAuthModel.DisplayName;
			idp.Enabled = dynamicAuthModel.Enabled;

			// Service-provider options may be absent on new or stored options; creating them here
			// keeps the nested assignments below from dereferencing null.
			samlAuthenticationOptions.ServiceProviderOptions ??= new();
			// Strings are copied only when non-blank and nullable settings only when non-null, so
			// a blank or null field keeps the current value; for example, an existing entity id
			// old-id with an empty SpEntityId in the model stays old-id.
			if (!string.IsNullOrWhiteSpace(dynamicAuthModel.SamlOptions.SpEntityId))
			{
				samlAuthenticationOptions.ServiceProviderOptions.EntityId = dynamicAuthModel.SamlOptions.SpEntityId;
			}
			if (!string.IsNullOrWhiteSpace(dynamicAuthModel.SamlOptions.SigningCertBase64))
			{
				// Certificates are decoded from base64 with their password. On update an empty
				// base64 keeps the stored certificate, so this path cannot clear one;
				// RemoveSpCertificate does that.
				samlAuthenticationOptions.ServiceProviderOptions.SigningCertificate = dynamicAuthModel.SamlOptions.SigningCertBase64.ToX509Certificate2(dynamicAuthModel.SamlOptions.SigningCertPassword);
			}
			if (!string.IsNullOrWhiteSpace(dynamicAuthModel.SamlOptions.EncryptionCertBase64))
			{
				samlAuthenticationOptions.ServiceProviderOptions.EncryptionCertificate = dynamicAuthModel.SamlOptions.EncryptionCertBase64.ToX509Certificate2(dynamicAuthModel.SamlOptions.EncryptionCertPassword);
			}

			if (!string.IsNullOrWhiteSpace(dynamicAuthModel.SamlOptions.IdpMetadataAddress))
			{
				samlAuthenticationOptions.IdentityProviderMetadataAddress = dynamicAuthModel.SamlOptions.IdpMetadataAddress;
			}
			if (!string.IsNullOrWhiteSpace(dynamicAuthModel.SamlOptions.SpMetadataAddress))
			{
				samlAuthenticationOptions.ServiceProviderOptions.MetadataPath = dynamicAuthModel.SamlOptions.SpMetadataAddress;
			}
			if (!string.IsNullOrWhiteSpace(dynamicAuthModel.SamlOptions.CallbackPath))
			{
				samlAuthenticationOptions.CallbackPath = dynamicAuthModel.SamlOptions.CallbackPath;
			}

			if (!string.IsNullOrWhiteSpace(dynamicAuthModel.SamlOptions.SignInScheme))
			{
				samlAuthenticationOptions.SignInScheme = dynamicAuthModel.SamlOptions.SignInScheme;
			}

			// SignOutScheme is the one setting copied unconditionally, so a null or empty value in
			// the model replaces the stored one.
			samlAuthenticationOptions.SignOutScheme = dynamicAuthModel.SamlOptions.SignOutScheme;

			if (!string.IsNullOrWhiteSpace(dynamicAuthModel.SamlOptions.SignedOutCallbackPath))
			{
				samlAuthenticationOptions.SignedOutCallbackPath = dynamicAuthModel.SamlOptions.SignedOutCallbackPath;
			}

			if (dynamicAuthModel.SamlOptions.RequireEncryptedAssertions != null)
			{
				samlAuthenticationOptions.ServiceProviderOptions.RequireEncryptedAssertions = dynamicAuthModel.SamlOptions.RequireEncryptedAssertions;
			}

			if (dynamicAuthModel.SamlOptions.RequireSignedAssertions != null)
			{
				samlAuthenticationOptions.ServiceProviderOptions.WantAssertionsSigned = dynamicAuthModel.SamlOptions.RequireSignedAssertions;
			}

			if (dynamicAuthModel.SamlOptions.RequireValidMetadataSignature != null)
			{
				samlAuthenticationOptions.RequireValidMetadataSignature = dynamicAuthModel.SamlOptions.RequireValidMetadataSignature;
			}

			if (dynamicAuthModel.SamlOptions.SignAuthenticationRequests != null)
			{
				samlAuthenticationOptions.ServiceProviderOptions.SignAuthenticationRequests = dynamicAuthModel.SamlOptions.SignAuthenticationRequests;
			}

			if (dynamicAuthModel.SamlOptions.AllowIdpInitiatedSso != null)
			{
				samlAuthenticationOptions.AllowIdpInitiatedSso = dynamicAuthModel.SamlOptions.AllowIdpInitiatedSso;
			}

			if (!string.IsNullOrWhiteSpace(dynamicAuthModel.SamlOptions.IdPInitiatedSsoCompletionPath))
			{
				samlAuthenticationOptions.IdPInitiatedSsoCompletionPath = dynamicAuthModel.SamlOptions.IdPInitiatedSsoCompletionPath;
			}

			if (dynamicAuthModel.SamlOptions.TimeComparisonTolerance != null)
			{
				samlAuthenticationOptions.TimeComparisonTolerance = dynamicAuthModel.SamlOptions.TimeComparisonTolerance;
			}

			// Assigning the options back stores the edited settings on the provider that is
			// returned.
			idp.SamlAuthenticationOptions = samlAuthenticationOptions;

			return idp;
		}

		internal DynamicAuthenticationModel FromSamlProviderToDynamicAuthModel(IdentityProvider identityProvider)
		{
			if (identityProvider.Type != Constants.DynamicAuthConstants.SAML)
				throw new ArgumentException($"{typeof(IdentityProvider)} is not Saml2p provider");

			var idp = new SamlDynamicIdentityProvider(identityProvider);

			// A provider without SAML options cannot be described, so this throws
			// SamlAuthenticationOptionsNotFound instead of returning a partial model.
			if (idp.SamlAuthenticationOptions == null)
			{
				throw new SamlAuthenticationOptionsNotFound();
			}

			// Path settings are read through Value to get plain strings; the other settings copy
			// across unchanged, matching the fields that ToSamlProvider writes.
			SamlOptions samlOptions = new()
			{
				SpEntityId = idp.SamlAuthenticationOptions.ServiceProviderOptions.EntityId,
				IdpMetadataAddress = idp.SamlAuthenticationOptions.IdentityProviderMetadataAddress,
				SpMetadataAddress = idp.SamlAuthenticationOptions.ServiceProviderOptions.MetadataPath.Value,
				CallbackPath = idp.SamlAuthenticationOptions.CallbackPath,
				SignInScheme = idp.SamlAuthenticationOptions.SignInScheme,
				SignOutScheme = idp.SamlAuthenticationOptions.SignOutScheme,
				SignedOutCallbackPath = idp.SamlAuthenticationOptions.SignedOutCallbackPath.Value,
				RequireEncryptedAssertions = idp.SamlAuthenticationOptions.ServiceProviderOptions.RequireEncryptedAssertions,
				RequireSignedAssertions = idp.SamlAuthenticationOptions.ServiceProviderOptions.WantAssertionsSigned,
				RequireValidMetadataSignature = idp.SamlAuthenticationOptions.RequireValidMetadataSignature,
				SignAuthenticationRequests = idp.SamlAuthenticationOptions.ServiceProviderOptions.SignAuthenticationRequests,
				AllowIdpInitiatedSso = idp.SamlAuthenticationOptions.AllowIdpInitiatedSso,
				IdPInitiatedSsoCompletionPath = idp.SamlAuthenticationOptions.IdPInitiatedSsoCompletionPath.Value,
				TimeComparisonTolerance = idp.SamlAuthenticationOptions.TimeComparisonTolerance,
			};

			// Only subject, thumbprint and validity dates are exposed, so the certificate data
			// itself stays out of the model; a certificate that is not set leaves its description
			// unset.
			if (idp.SamlAuthenticationOptions.ServiceProviderOptions.SigningCertificate != null)
			{
				samlOptions.SigningCertificateDto = new CertificateDescriptionDTO()
				{
					Subject = idp.SamlAuthenticationOptions.ServiceProviderOptions.SigningCertificate.Subject,
					Thumbprint = idp.SamlAuthenticationOptions.ServiceProviderOptions.SigningCertificate.Thumbprint,
					ValidFrom = idp.SamlAuthenticationOptions.ServiceProviderOptions.SigningCertificate.NotBefore,
					Expiration = idp.SamlAuthenticationOptions.ServiceProviderOptions.SigningCertificate.NotAfter,
				};
			}

			if (idp.SamlAuthenticationOptions.ServiceProviderOptions.EncryptionCertificate != null)
			{
				samlOptions.EncryptionCertificateDto = new CertificateDescriptionDTO()
				{
					Subject = idp.SamlAuthenticationOptions.ServiceProviderOptions.EncryptionCertificate.Subject,
					Thumbprint = idp.SamlAuthenticationOptions.ServiceProviderOptions.EncryptionCertificate.Thumbprint,
					ValidFrom = idp.SamlAuthenticationOptions.ServiceProviderOptions.EncryptionCertificate.NotBefore,
					Expiration = idp.SamlAuthenticationOptions.ServiceProviderOptions.EncryptionCertificate.NotAfter,
				};
			}

			// Type is fixed to SAML because only SAML providers get past the check at the top of
			// this method.
			return new DynamicAuthenticationModel()
			{
				Scheme = idp.Scheme,
				DisplayName = idp.DisplayName,
				Type = DynamicAuthenticationType.SAML,
				Enabled = idp.Enabled,
				SamlOptions = samlOptions,
			};
		}
	}
}
