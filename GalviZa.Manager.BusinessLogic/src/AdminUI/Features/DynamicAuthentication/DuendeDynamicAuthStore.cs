/*
 * Lists, loads, creates, updates and deletes dynamic identity providers through a unit of work,
 * using the injected mapper to translate between stored entities and DynamicAuthenticationModel.
 * Each public method opens its own unit of work and disposes it when it returns. Writes go mapper,
 * then repository, then Commit. Add and Update then re-read the provider with GetByScheme, so
 * callers receive what the read path produces, with the secret masked, rather than their input.
 * Errors from mapping or repository calls are rethrown as feature exceptions carrying only the
 * original message.
 */
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;


namespace AdminUI.Features.DynamicAuthentication
{
    public class DuendeDynamicAuthStore : IDynamicAuthStore
    {
        private readonly IUnitOfWorkFactory unitOfWorkFactory;

        private readonly IDynamicAuthServiceMapper<IdentityProvider> serviceMapper;

        public DuendeDynamicAuthStore(IUnitOfWorkFactory unitOfWorkFactory, IDynamicAuthServiceMapper<IdentityProvider> serviceMapper)
        {
            this.unitOfWorkFactory = unitOfWorkFactory ?? throw new ArgumentNullException(nameof(unitOfWorkFactory));
            this.serviceMapper = serviceMapper ?? throw new ArgumentNullException(nameof(serviceMapper));
        }

        /// <summary>
        /// Returns the repository's total count plus the page mapped to models. The Select is
        /// deferred, so mapping runs only when the caller enumerates, after the unit of work has
        /// been disposed.
        /// </summary>
        public async Task<(int, IEnumerable<DynamicAuthenticationModel>)> Get(Pagination pagination, string scheme, string filters = null)
        {

            using var uow = unitOfWorkFactory.Create();

            var res = await uow.IdentityProvidersRepository.Get(pagination, scheme, filters);

            var totalCount = res.Item1;

            var models = res.Item2.Select(idp => serviceMapper.ToDynamicAuthModel(idp));

            return (totalCount, models);
        }

        public async Task<DynamicAuthenticationModel> GetByScheme(string scheme)
        {
            // A blank or whitespace scheme throws ArgumentNullException, not ArgumentException.
            if(string.IsNullOrWhiteSpace(scheme))
            {
                throw new ArgumentNullException(nameof(scheme));
            }

            using var uow = unitOfWorkFactory.Create();

            var model = await uow.IdentityProvidersRepository.GetByScheme(scheme);

            // A missing provider yields null rather than an exception.
            return model is null ? null : serviceMapper.ToDynamicAuthModel(model);
        }

        public async Task<DynamicAuthenticationModel> Add(DynamicAuthenticationModel dynamicAuthModel)
        {
            if (dynamicAuthModel is null)
            {
                throw new ArgumentNullException(nameof(dynamicAuthModel));
            }

            using var uow = unitOfWorkFactory.Create();

            // For SAML, the SP metadata and sign-out paths are derived from the scheme before
            // mapping, e.g. scheme 'corp' gives '/federation/corp/metadata' and
            // '/federation/corp/signout-saml'. Values sent by the caller are overwritten.
            if (dynamicAuthModel.Type is DynamicAuthenticationType.SAML)
            {
                dynamicAuthModel.SamlOptions.SpMetadataAddress = "/federation/" + dynamicAuthModel.Scheme + "/metadata";
                dynamicAuthModel.SamlOptions.SignedOutCallbackPath = "/federation/" + dynamicAuthModel.Scheme + "/signout-saml";
            }

            

            // Mapping errors, such as an unsupported type or an invalid scope, and repository
            // errors become DynamicAuthenticationCreationFailureException holding only the
            // message.
            try
            {
                var entity = serviceMapper.ToIdentityProviderEntity(dynamicAuthModel);

                await uow.IdentityProvidersRepository.Add(entity);

            }
            catch (Exception ex)
            {
                throw new DynamicAuthenticationCreationFailureException(ex.Message);
            }

            // Commit sits outside the try, so its exceptions reach the caller unwrapped.
            await uow.Commit();

            // GetByScheme opens a second unit of work after the commit. A null result means the
            // new row could not be read back by its scheme.
            var dynamicAuth = await GetByScheme(dynamicAuthModel.Scheme);

            if(dynamicAuth is null)
            {
                throw new DynamicAuthenticationNotFoundException("Cannot find the Dynamic Authentication after storing it");
            }

            return dynamicAuth;
        }

       

        public async Task<DynamicAuthenticationModel> Update(DynamicAuthenticationModel dynamicAuthModel)
        {
            if (dynamicAuthModel is null)
            {
                throw new ArgumentNullException(nameof(dynamicAuthModel));
            }

            // The provider is looked up by scheme, so Update cannot rename a scheme.
            if (string.IsNullOrWhiteSpace(dynamicAuthModel.Scheme))
            {
                throw new ArgumentException("Scheme is null or white space");
            }

            using var uow = unitOfWorkFactory.Create();

            

            // The catch below also catches the not-found exception thrown inside this try. A
            // missing scheme therefore reaches the caller as
            // DynamicAuthenticationUpdateFailureException with the not-found message.
            try
            {
                var existingEntity = await uow.IdentityProvidersRepository.GetByScheme(dynamicAuthModel.Scheme);

                if (existingEntity is null)
                {
                    throw new DynamicAuthenticationNotFoundException("Not found Dynamic Authentication with Scheme: " + dynamicAuthModel.Scheme);
                }

                // The existing entity is handed to the mapper so fields the model leaves blank
                // keep their stored values.
                var entity = serviceMapper.ToIdentityProviderEntity(dynamicAuthModel, existingEntity);

                await uow.IdentityProvidersRepository.Update(entity);
            }
            catch (Exception ex)
            {

                throw new DynamicAuthenticationUpdateFailureException(ex.Message);
            }
            await uow.Commit();

            var dynamicAuth = await GetByScheme(dynamicAuthModel.Scheme);

            if (dynamicAuth is null)
            {
                throw new DynamicAuthenticationNotFoundException("Cannot find the Dynamic Authentication after storing it");
            }

            return dynamicAuth;
        }

        public async Task Delete(string scheme)
        {
            // Only null is rejected; an empty or blank scheme still goes to the repository.
            if(scheme is null)
            {
                throw new ArgumentNullException(nameof(scheme));
            }
            using var uow = unitOfWorkFactory.Create();

            
            try
            {
                await uow.IdentityProvidersRepository.Delete(scheme);
            }
            catch(Exception ex)
            {
                throw new DynamicAuthenticationDeleteFailureException(ex.Message);
            }
            await uow.Commit();
        }

     

        #region IDynamicAuthStore

        /// <summary>
        /// Always reports valid; no check is made.
        /// </summary>
        public Task<bool> IsValid()
        {
            return Task.FromResult(true);
        }

        #endregion
    }
}
