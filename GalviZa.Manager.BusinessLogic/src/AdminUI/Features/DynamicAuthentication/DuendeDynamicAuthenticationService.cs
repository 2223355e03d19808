/*
 * Manages dynamic authentication providers stored as identity-provider entities: paged listing,
 * lookup by scheme, create, update, delete, and replacing or removing a SAML provider's
 * service-provider signing or encryption certificate. Each public method checks its arguments
 * synchronously and then hands off to a private async counterpart. That counterpart opens its own
 * unit of work, reads or writes through IdentityProvidersRepository, and commits only after the
 * repository call succeeds. Conversion between entities and DynamicAuthenticationModel goes
 * through the injected IDynamicAuthServiceMapper, while the certificate operations rebuild the
 * entity through the SAML provider wrapper and the identity server mappers instead. Create, Update
 * and ReplaceSpCertificate return the persisted state by reading the scheme back through
 * GetByScheme after the commit.
 */
using AdminUI.Features.DynamicAuthentication;
using Duende.IdentityServer.EntityFramework.Mappers;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using GalviZa.Manager.Models.SAML;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Constants = GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace AdminUI.Features.DynamicAuthentication;

/// <summary>
/// Keeps no state between calls beyond its two injected collaborators; each operation creates and
/// disposes its own unit of work.
/// </summary>
public class DuendeDynamicAuthenticationService : IDynamicAuthenticationService
{
	private readonly IUnitOfWorkFactory unitOfWorkFactory;
	private readonly IDynamicAuthServiceMapper serviceMapper;

	public DuendeDynamicAuthenticationService(
		IUnitOfWorkFactory unitOfWorkFactory, 
		IDynamicAuthServiceMapper serviceMapper)
	{
		// Both collaborators are required, so a null one fails at construction rather than on
		// first use.
		this.unitOfWorkFactory = unitOfWorkFactory ?? throw new ArgumentNullException(nameof(unitOfWorkFactory));
		this.serviceMapper = serviceMapper ?? throw new ArgumentNullException(nameof(serviceMapper));
	}

	/// <summary>
	/// The providers are kept in the identity server's own configuration store, which the console
	/// always has, so dynamic authentication is always available (as the Duende store reports).
	/// </summary>
	public Task<bool> IsValid() => Task.FromResult(true);

	/// <summary>
	/// Returns one page of providers matching the scheme and optional filters; the Pagination built
	/// from page and pageSize is also carried by the result, so callers get back the page they
	/// asked for alongside TotalCount.
	/// </summary>
	public async Task<PagedResult<DynamicAuthenticationModel>> Get(int page, int pageSize, string scheme, string filters = null)
	{
		var pagination = new Pagination(page, pageSize);

		using var uow = this.unitOfWorkFactory.Create();

		// The repository returns the total number of matches together with only this page's
		// entities, so TotalCount can exceed the number of Results.
		var (totalCount, identityProviders) = await uow.IdentityProvidersRepository.Get(pagination, scheme, filters);
		// Select is deferred, so each entity is mapped when Results is enumerated, after this
		// method has returned and the unit of work has been disposed.
		var models = identityProviders.Select(idp => this.serviceMapper.ToDynamicAuthModel(idp));
		var pagedResult = new PagedResult<DynamicAuthenticationModel>(pagination)
		{
			TotalCount = totalCount,
			Results = models,
			IsSorted = true,
		};

		return pagedResult;
	}

	/// <summary>
	/// Virtual, and used by Create, Update and ReplaceSpCertificate to read back their result, so
	/// an override also changes what those methods return.
	/// </summary>
	public virtual Task<DynamicAuthenticationModel> GetByScheme(string name)
	{
		// Validation sits outside the async helper so that a blank name throws from this call
		// itself instead of surfacing when the returned task is awaited; the other public methods
		// follow the same split.
		if (string.IsNullOrWhiteSpace(name))
		{
			throw new ArgumentNullException(nameof(name), "Scheme cannot be null or whitespace.");
		}


		return InternalGetByScheme(name);
	}

	private async Task<DynamicAuthenticationModel> InternalGetByScheme(string name)
	{
		using var uow = this.unitOfWorkFactory.Create();

		var provider = await uow.IdentityProvidersRepository.GetByScheme(name);
		// An unknown scheme yields a null model rather than an exception.
		return provider == null ? null : this.serviceMapper.ToDynamicAuthModel(provider);
	}

	public Task<DynamicAuthenticationModel> Create(DynamicAuthenticationModel dynamicAuthModel)
	{
		if (dynamicAuthModel == null)
		{
			throw new ArgumentNullException(nameof(dynamicAuthModel));
		}

		if (string.IsNullOrWhiteSpace(dynamicAuthModel.Scheme))
		{
			throw new ArgumentNullException(nameof(dynamicAuthModel.Scheme), "Scheme cannot be null or whitespace.");
		}

		return InternalCreate(dynamicAuthModel);
	}

	private async Task<DynamicAuthenticationModel> InternalCreate(DynamicAuthenticationModel dynamicAuthModel)
	{
		using var uow = this.unitOfWorkFactory.Create();

		// Scheme names are unique: an existing provider with the same scheme stops creation before
		// anything is mapped or added.
		var existingIdentityProvider = await uow.IdentityProvidersRepository.GetByScheme(dynamicAuthModel.Scheme);
		if (existingIdentityProvider != null)
		{
			throw new DynamicAuthenticationAlreadyExistsException($"Scheme name {dynamicAuthModel.Scheme} is already in use");
		}

		// For SAML providers the metadata and sign-out callback paths are derived from the scheme,
		// overwriting what the caller sent, and the caller's model object is changed in place; for
		// scheme adfs they become /federation/adfs/metadata and /federation/adfs/signout-saml.
		if (dynamicAuthModel.Type == DynamicAuthenticationType.SAML)
		{
			dynamicAuthModel.SamlOptions.SpMetadataAddress = $"/federation/{dynamicAuthModel.Scheme}/metadata";
			dynamicAuthModel.SamlOptions.SignedOutCallbackPath = $"/federation/{dynamicAuthModel.Scheme}/signout-saml";
		}

		try
		{
			// Any mapping or Add failure is rethrown as
			// DynamicAuthenticationCreationFailureException carrying only the original message.
			var mappedIdentityProvider = this.serviceMapper.ToIdentityProviderEntity(dynamicAuthModel);
			await uow.IdentityProvidersRepository.Add(mappedIdentityProvider);
		}
		catch (Exception ex)
		{
			throw new DynamicAuthenticationCreationFailureException(ex.Message);
		}

		// Commit runs only when mapping and Add both succeeded; the result is then read back in a
		// separate unit of work through GetByScheme.
		await uow.Commit();
		return await GetByScheme(dynamicAuthModel.Scheme);
	}

	public Task<DynamicAuthenticationModel> Update(DynamicAuthenticationModel dynamicAuthModel)
	{
		if (dynamicAuthModel == null)
		{
			throw new ArgumentNullException(nameof(dynamicAuthModel));
		}

		if (string.IsNullOrWhiteSpace(dynamicAuthModel.Scheme))
		{
			throw new ArgumentException("Scheme is null or white space");
		}

		return InternalUpdate(dynamicAuthModel);
	}

	private async Task<DynamicAuthenticationModel> InternalUpdate(DynamicAuthenticationModel dynamicAuthModel)
	{
		using var uow = this.unitOfWorkFactory.Create();

		try
		{
			// The lookup sits inside the try, so an unknown scheme reaches callers as
			// DynamicAuthenticationUpdateFailureException with the not-found text as its message,
			// not as DynamicAuthenticationNotFoundException.
			var existingIdentityProvider = await uow.IdentityProvidersRepository.GetByScheme(dynamicAuthModel.Scheme);
			if (existingIdentityProvider == null)
			{
				throw new DynamicAuthenticationNotFoundException($"Not found Dynamic Authentication with Scheme: {dynamicAuthModel.Scheme}");
			}

			// The stored entity is passed to the mapper so the update builds on it. Because lookup
			// is by the model's scheme, Update cannot rename a provider: a changed scheme targets
			// a different record or none.
			var mappedIdentity = this.serviceMapper.ToIdentityProviderEntity(dynamicAuthModel, existingIdentityProvider);
			await uow.IdentityProvidersRepository.Update(mappedIdentity);
		}
		catch (Exception ex)
		{
			throw new DynamicAuthenticationUpdateFailureException(ex.Message);
		}

		await uow.Commit();
		return await GetByScheme(dynamicAuthModel.Scheme);
	}

	public Task Delete(string scheme)
	{
		if (string.IsNullOrWhiteSpace(scheme))
		{
			throw new ArgumentNullException(nameof(scheme), "Scheme cannot be null or whitespace.");
		}

		return InternalDelete(scheme);
	}

	private async Task InternalDelete(string scheme)
	{
		using var uow = this.unitOfWorkFactory.Create();

		try
		{
			// Any repository exception, whatever its cause, becomes
			// DynamicAuthenticationDeleteFailureException with the original message; this method
			// does no existence check of its own.
			await uow.IdentityProvidersRepository.Delete(scheme);
		}
		catch (Exception ex)
		{
			throw new DynamicAuthenticationDeleteFailureException(ex.Message);
		}

		await uow.Commit();
	}

	/// <summary>
	/// Installs an uploaded certificate as the service-provider signing or encryption certificate
	/// chosen by whichCert, and returns a description of the certificate as stored.
	/// </summary>
	public Task<CertificateDescriptionDTO> ReplaceSpCertificate(string scheme, CertificateUploadDto certificateUploadDto, SpCertificates whichCert)
	{
		if (string.IsNullOrWhiteSpace(scheme))
			throw new ArgumentNullException(nameof(scheme), "Scheme cannot be null or whitespace.");
		if (certificateUploadDto == null)
			throw new ArgumentNullException(nameof(certificateUploadDto));

		return InternalReplaceSpCertificate(scheme, certificateUploadDto, whichCert);
	}

	private async Task<CertificateDescriptionDTO> InternalReplaceSpCertificate(string scheme, CertificateUploadDto certificateUploadDto, SpCertificates whichCert)
	{
		using var uow = this.unitOfWorkFactory.Create();

		var identityProvider = await uow.IdentityProvidersRepository.GetByScheme(scheme);

		if (identityProvider == null)
		{
			throw new DynamicAuthenticationNotFoundException("Dynamic Authentication not found with scheme " + scheme);
		}

		// A provider of another type is reported with the same not-found exception as a missing
		// scheme, differing only in message.
		if (identityProvider.Type != Constants.DynamicAuthConstants.SAML)
		{
			throw new DynamicAuthenticationNotFoundException("This DynamicAuthentication is not SAML2P type");
		}

		DynamicAuthenticationModel model;

		try
		{
			// The entity is converted to the identity server model and wrapped so its SAML options
			// can be edited as objects; the injected mapper is not used on this path.
			var provider = new SamlDynamicIdentityProvider(identityProvider.ToModel());
			var samlAuthenticationOptions = provider.SamlAuthenticationOptions;

			// Decoding the base64 with the given password happens inside the try, so an
			// undecodable upload or a wrong password ends as
			// DynamicAuthenticationReplaceCertificateFailureException, which carries no message.
			X509Certificate2 certificate = certificateUploadDto.CertBase64.ToX509Certificate2(certificateUploadDto.CertPassword);
			// A whichCert value other than these two leaves both certificates unchanged, yet the
			// provider is still written and committed and an empty description is returned.
			if (whichCert == SpCertificates.SigningCert)
			{
				samlAuthenticationOptions.ServiceProviderOptions.SigningCertificate = certificate;
			}
			else if (whichCert == SpCertificates.EncryptionCert)
			{
				samlAuthenticationOptions.ServiceProviderOptions.EncryptionCertificate = certificate;
			}

			// The edited options are assigned back before conversion so that the entity is built
			// from the provider after the change.
			provider.SamlAuthenticationOptions = samlAuthenticationOptions;

			// The cast selects the identity server model type so the entity mapper's ToEntity
			// extension applies; the entity it produces is what the repository updates.
			var entity = ((Duende.IdentityServer.Models.IdentityProvider)provider).ToEntity();

			await uow.IdentityProvidersRepository.Update(entity);
		}
		catch (Exception)
		{
			throw new DynamicAuthenticationReplaceCertificateFailureException();
		}

		await uow.Commit();

		// The description comes from a fresh read, so its subject, thumbprint and validity dates
		// reflect the certificate as persisted.
		model = await GetByScheme(scheme);
		if (whichCert == SpCertificates.SigningCert)
		{
			return model.SamlOptions.SigningCertificateDto;
		}
		else if (whichCert == SpCertificates.EncryptionCert)
		{
			return model.SamlOptions.EncryptionCertificateDto;
		}
		else
		{
			return new CertificateDescriptionDTO();
		}
	}

	public Task RemoveSpCertificate(string scheme, SpCertificates whichCert)
	{
		if (string.IsNullOrWhiteSpace(scheme))
			throw new ArgumentNullException(nameof(scheme), "Scheme cannot be null or whitespace.");

		return InternalRemoveSpCertificate(scheme, whichCert);
	}

	/// <summary>
	/// Follows the same load, type check, edit, convert and commit sequence as
	/// InternalReplaceSpCertificate, but clears the chosen certificate instead.
	/// </summary>
	private async Task InternalRemoveSpCertificate(string scheme, SpCertificates whichCert)
	{
		using var uow = this.unitOfWorkFactory.Create();

		var identityProvider = await uow.IdentityProvidersRepository.GetByScheme(scheme);
		if (identityProvider == null)
		{
			throw new DynamicAuthenticationNotFoundException("Dynamic Authentication not found with scheme " + scheme);
		}

		if (identityProvider.Type != Constants.DynamicAuthConstants.SAML)
		{
			throw new DynamicAuthenticationNotFoundException("This DynamicAuthentication is not SAML2P type");
		}

		try
		{
			var provider = new SamlDynamicIdentityProvider(identityProvider.ToModel());
			var samlAuthenticationOptions = provider.SamlAuthenticationOptions;

			if (whichCert == SpCertificates.SigningCert)
			{
				// Removing a certificate that is not set throws
				// DynamicAuthenticationSpCertificateNotFoundException, but the surrounding catch
				// turns it into DynamicAuthenticationRemoveCertificateFailureException like any
				// other failure.
				if (samlAuthenticationOptions.ServiceProviderOptions.SigningCertificate == null)
				{
					throw new DynamicAuthenticationSpCertificateNotFoundException();
				}
				samlAuthenticationOptions.ServiceProviderOptions.SigningCertificate = null;
			}
			else if (whichCert == SpCertificates.EncryptionCert)
			{
				if (samlAuthenticationOptions.ServiceProviderOptions.EncryptionCertificate == null)
				{
					throw new DynamicAuthenticationSpCertificateNotFoundException();
				}
				samlAuthenticationOptions.ServiceProviderOptions.EncryptionCertificate = null;
			}

			provider.SamlAuthenticationOptions = samlAuthenticationOptions;

			var entity = ((Duende.IdentityServer.Models.IdentityProvider)provider).ToEntity();

			await uow.IdentityProvidersRepository.Update(entity);
		}
		catch (Exception)
		{
			throw new DynamicAuthenticationRemoveCertificateFailureException();
		}

		// Commit runs only once the update has succeeded.
		await uow.Commit();
	}
}
