using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections.Update;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using ModelContextProtocol;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.Models.SAML;
using System.Security.Cryptography.X509Certificates;
using GalviZa.Manager.BusinessLogic.Constants;
using EClient = GalviZa.Manager.BusinessLogic.Entities.Services.Client;

namespace GalviZa.Manager.BusinessLogic.MCP.Services;

public class SamlMcpValidator : ISamlMcpValidator
{
	private readonly IConfigureSamlServiceProvider _configureSamlServiceProvider;
	private readonly IDatabaseValidator _databaseValidator;
	private readonly IClaimsMappingValidation _claimsMappingMcpValidator;

	// Used for mapping the SAML Service Provider to its update model
	private readonly ServiceProviderMapper serviceProviderMapper;

	public SamlMcpValidator(
		IConfigureSamlServiceProvider configSamlServiceProvider,
		IDatabaseValidator databaseValidator,
		IClaimsMappingValidation claimsMappingValidation)
	{
		_configureSamlServiceProvider = configSamlServiceProvider;
		_databaseValidator = databaseValidator;
		_claimsMappingMcpValidator = claimsMappingValidation;
		serviceProviderMapper = new ServiceProviderMapper();
	}

	public async Task UpdateSaml(EClient client, UpdateSamlMcpDto samlSection, List<string> warnings)
	{
		// A missing section means nothing to change, not an error.
		if (samlSection == null)
			return;

		// Type and database capability are checked before any lookup, so a wrong client type fails
		// without touching the SAML store.
		if (client.ClientType != GenericClientType.Saml)
			throw new McpException("SAML settings can only be applied to clients of type SAML.");

		if (!_databaseValidator.IsSamlCapable())
			throw new McpException(ErrorCodeConstants.DatabaseErrors.SamlCompatibility.Description);

		// Find saml service by client id to see if a service already exists
		var samlServiceProvider =
			await _configureSamlServiceProvider.FindServiceProviderByClientDbId(client.Id);

		// A provider without an identifier is treated the same as a missing one.
		if (samlServiceProvider == null || string.IsNullOrWhiteSpace(samlServiceProvider.Identifier))
		{
			throw new McpException(
				"SAML Service Provider configuration not found for the specified client.");
		}

		// All section changes are applied to this mapped request and saved in one call at the end,
		// so an exception in any section discards those pending changes.
		var samlProviderToUpdate = serviceProviderMapper.MapToServiceModel(samlServiceProvider);

		UpdateSamlEndpoints(samlProviderToUpdate, samlSection.EndpointsSection);
		await UpdateSamlClaimMappings(samlProviderToUpdate, samlSection.ClaimMappingsSection);
		// Signing and encryption certificate changes in the request and response steps are written
		// straight through the service as they run, before the final update call, so a later
		// exception leaves those certificate changes in place while the endpoint, mapping and
		// option changes on the mapped request are never saved.
		await UpdateSamlRequest(samlProviderToUpdate, samlSection.RequestSection, [.. samlServiceProvider.SigningCertificates], warnings);
		await UpdateSamlResponse(samlProviderToUpdate, samlSection.ResponseSection);

		UpdateSamlAdvancedSettings(samlProviderToUpdate, samlSection.AdvanceSection);
		await _configureSamlServiceProvider.UpdateServiceProviderForClient(samlProviderToUpdate);
	}

	/// <summary>
	/// Updates the SAML endpoints section based on the provided DTO.
	/// </summary>
	/// <param name="samlProviderToUpdate">The original Saml Service Provider Update Request </param>
	/// <param name="updateEndpointsSection">The DTO from MCP for the processed Endpoints Section</param>
	/// <exception cref="McpException">Exception containing a value that is mcp compatible</exception>
	private void UpdateSamlEndpoints(ServiceProviderUpdateRequest samlProviderToUpdate, UpdateSamlEndpointsMcpDto updateEndpointsSection)
	{
		if (updateEndpointsSection == null)
		{
			return;
		}

		// Add ACS
		if (updateEndpointsSection.AddAcsEndpoints != null && updateEndpointsSection.AddAcsEndpoints.Any())
		{
			foreach (var acs in updateEndpointsSection.AddAcsEndpoints)
			{
				var bindingType = ValidateBindingType(acs.Binding);
				ValidateHttpUrl(acs.LocationUrl);

				// Duplicates are matched on the normalised binding and the exact location string,
				// so the same URL with a different binding counts as a new endpoint and a
				// differently cased URL is not a duplicate.
				if (samlProviderToUpdate.AssertionConsumerServices.Any(existingAcs =>
					existingAcs.Binding == bindingType &&
					existingAcs.Location == acs.LocationUrl))
				{
					continue; // Already exists, skip
				}

				// With no index given, the next index starts at count plus one and then climbs
				// past any taken value, e.g. indexes 1 and 3 with two entries start at 3 and
				// settle on 4. A caller-given index is also bumped upward rather than rejected
				// when it is taken.
				int index = acs.Index ?? (samlProviderToUpdate.AssertionConsumerServices.Count + 1);
				while (samlProviderToUpdate.AssertionConsumerServices.Any(existingAcs => existingAcs.Index == index))
				{
					index++; // Ensure unique index
				}
				samlProviderToUpdate.AssertionConsumerServices.Add(
					new SamlService(bindingType, acs.LocationUrl, index, isDefault: false));
			}
		}

		// Remove ACS
		if (updateEndpointsSection.RemoveAcsEndpoints != null && updateEndpointsSection.RemoveAcsEndpoints.Any())
		{
			foreach (var acsToRemove in updateEndpointsSection.RemoveAcsEndpoints)
			{
				var bindingType = ValidateBindingType(acsToRemove.Binding);

				// Find ACS to be removed with the binding value and url
				var acsToRemoveFromSaml =
					samlProviderToUpdate.AssertionConsumerServices.FirstOrDefault(acs =>
						acs.Binding == bindingType &&
						acs.Location == acsToRemove.LocationUrl);

				if (acsToRemoveFromSaml != null)
				{
					samlProviderToUpdate.AssertionConsumerServices.Remove(acsToRemoveFromSaml);
				}
			}

			// Only the ACS list must keep at least one entry; SLO and ARS removals may empty their
			// lists. The check runs only when removals were requested.
			if (samlProviderToUpdate.AssertionConsumerServices == null ||
				!samlProviderToUpdate.AssertionConsumerServices.Any())
			{
				throw new McpException(
					"SAML Service Provider must have at least one Assertion Consumer Service after the update.");
			}
		}

		// Option to update the default ACS endpoint
		// *Will only be able to set to default a currently and still existing ACS
		if (!string.IsNullOrWhiteSpace(updateEndpointsSection.NewDefaultAcsEndpoint))
		{
			// The default endpoint is chosen after adds and removes, so it may point at an
			// endpoint added in this same call but not at one just removed.
			bool foundOne = false;

			// Check to see if the desired default endpoint exists
			foreach (var acs in samlProviderToUpdate.AssertionConsumerServices)
			{
				if (acs.Location == updateEndpointsSection.NewDefaultAcsEndpoint)
				{
					foundOne = true;
					break;
				}
			}

			samlProviderToUpdate.AssertionConsumerServices.ForEach(acs =>
			{
				// Matching is by location only, so every endpoint sharing that URL under different
				// bindings becomes default, and all others are cleared.
				acs.IsDefault = acs.Location == updateEndpointsSection.NewDefaultAcsEndpoint;

				if (acs.IsDefault)
				{
					foundOne = true;
				}
			});

			if (!foundOne)
			{
				throw new McpException("The specified Default ACS Endpoint was not found in the existing or added ACS endpoints.");
			}
		}

		// Add SLO
		if (updateEndpointsSection.AddSloEndpoints != null && updateEndpointsSection.AddSloEndpoints.Any())
		{
			foreach (var slo in updateEndpointsSection.AddSloEndpoints)
			{
				var bindingType = ValidateBindingType(slo.Binding);
				ValidateHttpUrl(slo.LocationUrl);

				if (samlProviderToUpdate.SingleLogoutServices.Any(existingSlo =>
					existingSlo.Binding == bindingType &&
					existingSlo.Location == slo.LocationUrl))
				{
					continue; // Already exists, skip
				}

				int index = slo.Index ?? (samlProviderToUpdate.SingleLogoutServices.Count + 1);
				while (samlProviderToUpdate.SingleLogoutServices.Any(existingAcs => existingAcs.Index == index))
				{
					index++; // Ensure unique index
				}

				samlProviderToUpdate.SingleLogoutServices.Add(
					new SamlService(bindingType, slo.LocationUrl, index, isDefault: false));
			}
		}

		// Remove SLO
		if (updateEndpointsSection.RemoveSloEndpoints != null && updateEndpointsSection.RemoveSloEndpoints.Any())
		{
			foreach (var sloToRemove in updateEndpointsSection.RemoveSloEndpoints)
			{
				var bindingType = ValidateBindingType(sloToRemove.Binding);

				// Find SLO to be removed with the binding type and url
				var sloToRemoveFromSaml =
					samlProviderToUpdate.SingleLogoutServices.FirstOrDefault(slo =>
						slo.Binding == bindingType &&
						slo.Location == sloToRemove.LocationUrl);

				if (sloToRemoveFromSaml != null)
				{
					samlProviderToUpdate.SingleLogoutServices.Remove(sloToRemoveFromSaml);
				}
			}
		}

		// Option to update the default SLO
		// *Will only be able to set to default a currently and still existing SLO
		if (!string.IsNullOrWhiteSpace(updateEndpointsSection.NewDefaultSloEndpoint))
		{
			bool foundOne = false;

			// Check to see if the desired default endpoint exists
			foreach (var sp in samlProviderToUpdate.SingleLogoutServices)
			{
				if (sp.Location == updateEndpointsSection.NewDefaultSloEndpoint)
				{
					foundOne = true;
					break;
				}
			}

			samlProviderToUpdate.SingleLogoutServices.ForEach(slo =>
			{
				slo.IsDefault = slo.Location == updateEndpointsSection.NewDefaultSloEndpoint;

				if (slo.IsDefault)
				{
					foundOne = true;
				}
			});

			if (!foundOne)
			{
				throw new McpException("The specified Default SLO Endpoint was not found in the existing or added SLO endpoints.");
			}
		}

		// Add ARS - (SOAP is the only ARS endpoint binding type)
		if (updateEndpointsSection.AddArsEndpoints != null && updateEndpointsSection.AddArsEndpoints.Any())
		{
			foreach (var ars in updateEndpointsSection.AddArsEndpoints)
			{
				// ARS endpoints always get the SOAP binding, so duplicates and removals match on
				// the URL alone.
				var bindingType = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP";
				ValidateHttpUrl(ars.LocationUrl);

				// Add only if ARS url does not already exist
				if (samlProviderToUpdate.ArtifactResolutionServices.All(existingAcs =>
					existingAcs.Location != ars.LocationUrl))
				{
					int index = ars.Index ?? (samlProviderToUpdate.ArtifactResolutionServices.Count + 1);
					while (samlProviderToUpdate.ArtifactResolutionServices.Any(existingAcs => existingAcs.Index == index))
					{
						index++; // Ensure unique index
					}

					samlProviderToUpdate.ArtifactResolutionServices.Add(
						new SamlService(bindingType, ars.LocationUrl, index, isDefault: false));
				}
			}
		}

		if (updateEndpointsSection.RemoveArsEndpoints != null && updateEndpointsSection.RemoveArsEndpoints.Any())
		{
			foreach (var arsToRemove in updateEndpointsSection.RemoveArsEndpoints)
			{
				// Find ARS to be removed with the url - only one binding type for now, so no need to validate
				var arsToRemoveFromSaml =
					samlProviderToUpdate.ArtifactResolutionServices.FirstOrDefault(ars =>
						ars.Location == arsToRemove);

				if (arsToRemoveFromSaml != null)
				{
					samlProviderToUpdate.ArtifactResolutionServices.Remove(arsToRemoveFromSaml);
				}
			}
		}

		// Option to update the default saml ARS
		if (!string.IsNullOrWhiteSpace(updateEndpointsSection.NewDefaultArsEndpoint))
		{
			bool foundOne = false;

			// Check to see if the desired default endpoint exists
			foreach (var rp in samlProviderToUpdate.ArtifactResolutionServices)
			{
				if (rp.Location == updateEndpointsSection.NewDefaultArsEndpoint)
				{
					foundOne = true;
					break;
				}
			}

			samlProviderToUpdate.ArtifactResolutionServices.ForEach(ars =>
			{
				ars.IsDefault = ars.Location == updateEndpointsSection.NewDefaultArsEndpoint;

				if (ars.IsDefault)
				{
					foundOne = true;
				}
			});

			if (!foundOne)
			{
				throw new McpException("The specified Default ARS Endpoint was not found in the existing or added ARS endpoints.");
			}
		}
	}

	/// <summary>
	/// Updates the claim mappings section based on the provided DTO
	/// </summary>
	/// <param name="samlProviderToUpdate">The original Saml Service Provider Update Request </param>
	/// <param name="claimMappingsSection">The DTO from MCP for the processed Claim Mappings Section</param>
	/// <exception cref="McpException">Exception containing a value that is mcp compatible</exception>
	private async Task UpdateSamlClaimMappings(ServiceProviderUpdateRequest samlProviderToUpdate, UpdateClaimMappingsMcpDto claimMappingsSection)
	{
		if (claimMappingsSection == null)
		{
			return;
		}

		await _claimsMappingMcpValidator.AddClaimMappings(samlProviderToUpdate.ClaimMappings, claimMappingsSection.AddClaimMappings);
		_claimsMappingMcpValidator.RemoveClaimMappings(samlProviderToUpdate.ClaimMappings, claimMappingsSection.RemoveClaimMappings);
	}

	/// <summary>
	/// Updates the SAML request section based on the provided DTO
	/// </summary>
	/// <param name="samlProviderToUpdate">The original Saml Service Provider Update Request </param>
	/// <param name="requestSection">The DTO from MCP for the processed Request Section</param>
	/// <param name="existingSigningCerts">List of all the signing certificates to be removed if necessary</param>
	/// <param name="warnings">List of warnings if there is an error with a particular action but the rest of the request was successful</param>
	/// <exception cref="McpException">Exception containing a value that is mcp compatible</exception>
	private async Task UpdateSamlRequest(
	ServiceProviderUpdateRequest samlProviderToUpdate,
	UpdateSamlRequestMcpDto requestSection,
	List<X509Certificate2> existingSigningCerts, List<string> warnings)
	{
		if (requestSection == null)
		{
			return;
		}

		// Null fields keep the current value, so only fields the caller sets are changed.
		samlProviderToUpdate.RequireSamlMessageDestination = requestSection.RequireRequestDestination ?? samlProviderToUpdate.RequireSamlMessageDestination;

		if (requestSection.RequireAuthenticationRequestSigned != null)
		{
			// The comparison is case-insensitive; "global" clears the per-client value by storing
			// null.
			switch (requestSection.RequireAuthenticationRequestSigned.ToLower())
			{
				case "true":
					samlProviderToUpdate.RequireAuthenticationRequestsSigned = true;
					break;
				case "false":
					samlProviderToUpdate.RequireAuthenticationRequestsSigned = false;
					break;
				case "global":
					samlProviderToUpdate.RequireAuthenticationRequestsSigned = null;
					break;
				default:
					throw new McpException("Invalid value for Require Authentication Request Signed. Allowed values are 'true', 'false', or 'global'.");
			}
		}

		samlProviderToUpdate.RequireSignedArtifactResolveRequests = requestSection.RequireSignedArtifactResolveRequests ?? samlProviderToUpdate.RequireSignedArtifactResolveRequests;

		// Add Sign Certificate
		if (requestSection.AddSigningCertificates != null && requestSection.AddSigningCertificates.Any())
		{
			List<X509Certificate2> certsToBeAdded = [];
			foreach (var cert in requestSection.AddSigningCertificates)
			{
				X509Certificate2 certificateToAdd;

				try
				{
					certificateToAdd = X509Certificate2.CreateFromPem(cert.AsSpan());
				}
				catch (Exception) // if pem is not available, try to read it as a base64 string
				{
					try
					{
						certificateToAdd = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(cert));
					}
					catch (Exception)
					{
						throw new McpException("Failed to parse the provided public certificate. Ensure it is in PEM or Base64 format.");
					}
				}

				certsToBeAdded.Add(certificateToAdd);
			}

			// All certificates are parsed before this single call, so one unparsable certificate
			// in the list aborts the whole add and none of the list is stored.
			await _configureSamlServiceProvider.AddSigningCertificates(samlProviderToUpdate.ExtendedClientDbId, certsToBeAdded);
		}

		// Remove Signing Certificates
		if (requestSection.RemoveSigningCertificates != null && requestSection.RemoveSigningCertificates.Any())
		{
			foreach (var thumbprint in requestSection.RemoveSigningCertificates)
			{
				// Removal only matches certificates loaded before this update, so a certificate
				// added in the same request cannot be removed by the same request and yields a
				// warning instead. Thumbprints compare ignoring case, and the stored casing is
				// what gets passed on.
				var certToBeDeleted = existingSigningCerts?.FirstOrDefault(c => string.Equals(c.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase));
				if (certToBeDeleted == null)
				{
					// A missing thumbprint is a warning, not an error, so the rest of the update
					// still goes ahead.
					warnings.Add($"Signing certificate with thumbprint '{thumbprint}' not found before trying to delete. Check if the thumbprint is correct or the certificate was already removed.");
					continue;
				}

				await _configureSamlServiceProvider.RemoveSigningCertificate(samlProviderToUpdate.ExtendedClientDbId, certToBeDeleted.Thumbprint);
			}
		}
	}

	/// <summary>
	/// Updates the SAML response section based on the provided DTO
	/// </summary>
	/// <param name="samlProviderToUpdate">The original Saml Service Provider Update Request </param>
	/// <param name="responseSection">The DTO from MCP for the processed Response Section</param>
	/// <exception cref="McpException">Exception containing a value that is mcp compatible</exception>
	private async Task UpdateSamlResponse(ServiceProviderUpdateRequest samlProviderToUpdate, UpdateSamlResponseMcpDto responseSection)
	{
		if (responseSection == null)
		{
			return;
		}

		samlProviderToUpdate.SignAssertions = responseSection.SignAssertions ?? samlProviderToUpdate.SignAssertions;
		samlProviderToUpdate.EncryptAssertions = responseSection.EncryptAssertions ?? samlProviderToUpdate.EncryptAssertions;
		samlProviderToUpdate.RequireSignedArtifactResponses = responseSection.RequireSignedArtifactResponses ?? samlProviderToUpdate.RequireSignedArtifactResponses;

		// Remove
		if (responseSection.RemoveEncryptionCertificate)
		{
			// this call is an update in itself. No need to call the service provider update
			await _configureSamlServiceProvider.RemoveEncryptionCertificate(samlProviderToUpdate.ExtendedClientDbId);
		}

		// Add/Replace
		if (!string.IsNullOrWhiteSpace(responseSection.AddOrReplaceEncryptionCertificate))
		{
			X509Certificate2 encryptionCert;

			try
			{
				// PEM is tried first; any failure there falls back to raw Base64 DER, and only a
				// failure of both is reported.
				encryptionCert = X509Certificate2.CreateFromPem(responseSection.AddOrReplaceEncryptionCertificate.AsSpan());
			}
			catch (Exception) // if pem is not available, try to read it as a base64 string
			{
				try
				{
					encryptionCert = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(responseSection.AddOrReplaceEncryptionCertificate));
				}
				catch (Exception)
				{
					throw new McpException("Failed to parse the provided public encryption certificate. Ensure it is in PEM or Base64 format.");
				}
			}

			// this call is an update in itself. No need to call the service provider update
			_configureSamlServiceProvider.SetEncryptionCertificate(samlProviderToUpdate.ExtendedClientDbId, encryptionCert).GetAwaiter().GetResult();
		}
	}

	public string ValidateBindingType(string bindingOption)
	{
		// Short names and full URNs are matched in lower case and always returned as the canonical
		// URN, so stored values compare equal whatever casing the caller used. A null binding
		// fails here on the call to lower case rather than with the error message.
		return bindingOption.ToLower() switch
		{
			"post" or "urn:oasis:names:tc:saml:2.0:bindings:http-post" => "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST",
			"redirect" or "urn:oasis:names:tc:saml:2.0:bindings:http-redirect" => "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect",
			"artifact" or "urn:oasis:names:tc:saml:2.0:bindings:http-artifact" => "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact",
			_ => throw new McpException($"Invalid ACS binding type: {bindingOption}. Allowed values are 'POST', 'Redirect', or 'Artifact'."),
		};
	}

	/// <summary>
	/// Validates if the URL is in a proper Http or Https format
	/// </summary>
	/// <param name="url">Input URL to be validated</param>
	/// <exception cref="McpException">Exception containing a value that is mcp compatible</exception>
	private void ValidateHttpUrl(string url)
	{
		// Relative URLs and non-HTTP schemes are rejected; the URL is stored as given, not in its
		// parsed form.
		if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
			(uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
		{
			throw new McpException($"Invalid URL format: {url}. URL must be absolute and use HTTP or HTTPS scheme.");
		}
	}

	/// <summary>
	/// Updates additional advanced settings for the SAML Service Provider, such as allowing IdP initiated SSO, artifact delivery binding type, and name identifier format.
	/// </summary>
	/// <param name="samlProviderToUpdate">The original Saml Service Provider Update Request </param>
	/// <param name="advanceSection">The DTO from MCP for the processed Advanced Section</param>
	/// <exception cref="McpException">Exception containing a value that is mcp compatible</exception>
	private void UpdateSamlAdvancedSettings(ServiceProviderUpdateRequest samlProviderToUpdate, UpdateSamlAdvanceMcpDto advanceSection)
	{
		if (advanceSection == null)
		{
			return;
		}

		samlProviderToUpdate.AllowIdpInitiatedSso = advanceSection.AllowIdPInitiatedSSO ?? samlProviderToUpdate.AllowIdpInitiatedSso;

		if (!string.IsNullOrWhiteSpace(advanceSection.ArtifactDeliveryBindingType))
		{
			var bindingType = ValidateBindingType(advanceSection.ArtifactDeliveryBindingType);

			// Artifact passes binding validation but is not allowed as its own delivery binding,
			// so only POST or Redirect get through.
			if (bindingType != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST" &&
				bindingType != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
			{
				throw new McpException("Invalid Artifact Delivery Binding Type. Allowed values are 'POST' or 'Redirect'.");
			}

			samlProviderToUpdate.ArtifactDeliveryBindingType = bindingType;
		}

		// A null format keeps the current one; any non-null string is stored without checking.
		samlProviderToUpdate.NameIdentifierFormat = advanceSection.NameIdentifierFormat ?? samlProviderToUpdate.NameIdentifierFormat;
	}
}
