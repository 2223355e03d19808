using System;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Models.SAML;

namespace AdminUI.Features.DynamicAuthentication;

/// <summary>
/// The service over whichever provider store the feature flag registers (IDynamicAuthStore: the
/// Cydetra store in the program): it adds paging and the SAML service provider certificates, which it
/// edits through the store's model (new certificate text replaces the stored one, no certificate at
/// all clears it).
/// </summary>
public class DynamicAuthenticationService : IDynamicAuthenticationService
{
	private readonly IDynamicAuthStore store;

	public DynamicAuthenticationService(IDynamicAuthStore store)
	{
		this.store = store ?? throw new ArgumentNullException(nameof(store));
	}

	public Task<bool> IsValid() => this.store.IsValid();

	public async Task<PagedResult<DynamicAuthenticationModel>> Get(int page, int pageSize, string scheme, string filters = null)
	{
		var pagination = new Pagination(page, pageSize);

		var (totalCount, models) = await this.store.Get(pagination, scheme, filters);

		return new PagedResult<DynamicAuthenticationModel>(pagination)
		{
			TotalCount = totalCount,
			Results = models,
			IsSorted = true,
		};
	}

	public Task<DynamicAuthenticationModel> GetByScheme(string name)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			throw new ArgumentNullException(nameof(name), "Scheme cannot be null or whitespace.");
		}

		return this.store.GetByScheme(name);
	}

	public async Task<DynamicAuthenticationModel> Create(DynamicAuthenticationModel dynamicAuthModel)
	{
		if (dynamicAuthModel == null)
		{
			throw new ArgumentNullException(nameof(dynamicAuthModel));
		}

		// The scheme is the key of every other operation.
		if (!string.IsNullOrWhiteSpace(dynamicAuthModel.Scheme) && await this.store.GetByScheme(dynamicAuthModel.Scheme) != null)
		{
			throw new DynamicAuthenticationAlreadyExistsException($"Scheme name {dynamicAuthModel.Scheme} is already in use");
		}

		return await this.store.Add(dynamicAuthModel);
	}

	public Task<DynamicAuthenticationModel> Update(DynamicAuthenticationModel dynamicAuthModel) => this.store.Update(dynamicAuthModel);

	public Task Delete(string scheme) => this.store.Delete(scheme);

	public async Task<CertificateDescriptionDTO> ReplaceSpCertificate(string scheme, CertificateUploadDto certificateUploadDto, SpCertificates whichCert)
	{
		if (certificateUploadDto == null)
		{
			throw new ArgumentNullException(nameof(certificateUploadDto));
		}

		var model = await GetSamlProvider(scheme);
		try
		{
			if (whichCert == SpCertificates.SigningCert)
			{
				(model.SamlOptions.SigningCertBase64, model.SamlOptions.SigningCertPassword) = (certificateUploadDto.CertBase64, certificateUploadDto.CertPassword);
			}
			else if (whichCert == SpCertificates.EncryptionCert)
			{
				(model.SamlOptions.EncryptionCertBase64, model.SamlOptions.EncryptionCertPassword) = (certificateUploadDto.CertBase64, certificateUploadDto.CertPassword);
			}

			model = await this.store.Update(model);
		}
		catch (Exception)
		{
			throw new DynamicAuthenticationReplaceCertificateFailureException();
		}

		return whichCert == SpCertificates.SigningCert ? model.SamlOptions.SigningCertificateDto
			: whichCert == SpCertificates.EncryptionCert ? model.SamlOptions.EncryptionCertificateDto
			: new CertificateDescriptionDTO();
	}

	public async Task RemoveSpCertificate(string scheme, SpCertificates whichCert)
	{
		var model = await GetSamlProvider(scheme);
		try
		{
			// Removing a certificate that is not set is an error rather than a silent success.
			if (whichCert == SpCertificates.SigningCert)
			{
				if (model.SamlOptions.SigningCertificateDto == null)
				{
					throw new DynamicAuthenticationSpCertificateNotFoundException();
				}
				model.SamlOptions.SigningCertificateDto = null;
			}
			else if (whichCert == SpCertificates.EncryptionCert)
			{
				if (model.SamlOptions.EncryptionCertificateDto == null)
				{
					throw new DynamicAuthenticationSpCertificateNotFoundException();
				}
				model.SamlOptions.EncryptionCertificateDto = null;
			}

			await this.store.Update(model);
		}
		catch (Exception)
		{
			throw new DynamicAuthenticationRemoveCertificateFailureException();
		}
	}

	/// <summary>
	/// Only SAML providers carry service provider certificates; a provider of another type is
	/// reported as not found, the same as a missing scheme.
	/// </summary>
	private async Task<DynamicAuthenticationModel> GetSamlProvider(string scheme)
	{
		var model = await GetByScheme(scheme)
			?? throw new DynamicAuthenticationNotFoundException("Dynamic Authentication not found with scheme " + scheme);

		if (model.Type != DynamicAuthenticationType.SAML)
		{
			throw new DynamicAuthenticationNotFoundException("This DynamicAuthentication is not SAML2P type");
		}

		return model;
	}
}
