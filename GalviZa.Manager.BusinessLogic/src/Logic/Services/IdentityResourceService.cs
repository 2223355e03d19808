/*
 * Creates, reads, updates and deletes identity resources, opening a fresh unit of work for each
 * call and disposing it when the call ends. Writes go through the repository and are committed
 * only when the repository step succeeds. Apart from argument checks, failures are returned as
 * IdentityResult errors rather than thrown. Create and Update check name uniqueness through a
 * validator built over the same unit of work as the write. Update and Delete refuse resources
 * whose stored NonEditable flag is set.
 */
using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.EntityFramework.Mappers;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DuendeIdentityResourceEntity = Duende.IdentityServer.EntityFramework.Entities.IdentityResource;
using ServiceIdentityResource = GalviZa.Manager.BusinessLogic.Entities.Services.IdentityResource;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public class IdentityResourceService : IIdentityResourceService
    {
        private readonly IUnitOfWorkFactory factory;
        private readonly IValidator<ServiceIdentityResource> resourceValidator;
        private readonly ILookupNormalizer normalizer;
        private readonly IResourceNameValidatorFactory resourceNameValidatorFactory;

        public IdentityResourceService(IUnitOfWorkFactory factory, IValidator<ServiceIdentityResource> resourceValidator, ILookupNormalizer normalizer, IResourceNameValidatorFactory resourceNameValidatorFactory)
        {
            // All four dependencies are required, and a null one throws before any field is
            // assigned.
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }
            if (resourceValidator == null)
            {
                throw new ArgumentNullException(nameof(resourceValidator));
            }
            if (normalizer == null)
            {
                throw new ArgumentNullException(nameof(normalizer));
            }
            if (resourceNameValidatorFactory == null)
            {
                throw new ArgumentNullException(nameof(resourceNameValidatorFactory));
            }
            this.factory = factory;
            this.resourceValidator = resourceValidator;
            this.normalizer = normalizer;
            this.resourceNameValidatorFactory = resourceNameValidatorFactory;
        }

        public async Task<IdentityResult> Create(ServiceIdentityResource resource)
        {
            if (resource is null)
            {
                throw new ArgumentNullException(nameof(resource));
            }

            // Content validation runs before a unit of work is opened, so an invalid resource
            // never reaches the store.
            var validateResult = await resourceValidator.Validate(resource);
            if (!validateResult.Succeeded)
            {
                return validateResult;
            }
            using var uow = factory.Create();
            // The name validator is created over this unit of work, so its lookup runs against the
            // same context that will add the resource.
            var resourceNameValidator = resourceNameValidatorFactory.Create(uow);
            if (!await resourceNameValidator.IsValidResourceName(resource.Name))
            {
                // A taken name is reported as a failed result, not an exception.
                return IdentityResult.Failed(new IdentityError() { Description = "Resource with Name " + resource.Name + " already exists" });
            }
            // A failed add is returned as is and nothing is committed; when the add succeeds, the
            // commit result replaces it.
            var result = await uow.IdentityResourceRepository.Add(resource);
            if (result.Succeeded)
            {
                result = await uow.Commit();
            }

            return result;
        }

        public async Task<IdentityResult> Delete(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }
            // Starting from Success makes an unknown id a no-op that still commits and reports
            // success.
            var result = IdentityResult.Success;
            using (var uow = factory.Create())
            {
                var resource = await uow.IdentityResourceRepository.GetById(id);
                if (resource != null)
                {
                    // Reserved resources are refused before any delete is issued, and the unit of
                    // work is left uncommitted.
                    if (resource.NonEditable)
                    {
                        return IdentityResult.Failed(new IdentityError() { Description = "Cannot delete reserved resource" });
                    }
                    result = await uow.IdentityResourceRepository.Delete(resource.Id);
                }
                if (!result.Succeeded)
                {
                    return result;
                }
                // This commit is reached both after a successful delete and when no resource was
                // found.
                result = await uow.Commit();
            }
            return result;
        }

        public async Task<ServiceIdentityResource> GetById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(id));
            }

            using var uow = factory.Create();
            return await uow.IdentityResourceRepository.GetById(id);
        }

        public async Task<ServiceIdentityResource> GetByIdentityResourceName(string identityResourceName)
        {
            if (string.IsNullOrWhiteSpace(identityResourceName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(identityResourceName));
            }

            using var uow = factory.Create();
            return await uow.IdentityResourceRepository.GetByName(identityResourceName);
        }

        public async Task<IList<ServiceIdentityResource>> Get(string name = null)
        {
            using var uow = factory.Create();
            // Without a name every resource is returned. With one, the filter keeps resources
            // whose NormalizedName contains the normalized term. For example, if the normalizer
            // upper-cases, "prof" becomes "PROF" and matches "PROFILE".
            var resources = await uow.IdentityResourceRepository.GetAll();
            if (!string.IsNullOrWhiteSpace(name))
            {
                resources = resources.Where(x => x.NormalizedName.Contains(normalizer.NormalizeName(name)));
            }
            // The sequence is materialised here, inside the using scope, so enumeration finishes
            // before the unit of work is disposed.
            return resources.ToList();
        }

        public async Task<IdentityResult> Update(ServiceIdentityResource resource)
        {
            if (resource is null)
            {
                throw new ArgumentNullException(nameof(resource));
            }
            using var uow = factory.Create();

            // The lookup uses the incoming Id, so an unknown Id fails here with a message rather
            // than in the repository update.
            var existingResource = await uow.IdentityResourceRepository.GetById(resource.Id);
            if (existingResource == null)
            {
                return IdentityResult.Failed(new IdentityError() { Description = "Resource with Id " + resource.Id + " does not exist" });
            }

            // The flag is read from the stored resource, so the refusal does not depend on what
            // the caller sends.
            if (existingResource.NonEditable)
            {
                return IdentityResult.Failed(new IdentityError() { Description = "Cannot update reserved resource" });

            }

            // No need to continue if resource name has not changed
            if (existingResource.Name != resource.Name)
            {
                // This is reached only when the names differ by ordinal, case-sensitive
                // comparison, so a change in letter case alone is still checked for uniqueness.
                var resourceNameValidator = resourceNameValidatorFactory.Create(uow);
                if (!await resourceNameValidator.IsValidResourceName(resource.Name))
                {
                    return IdentityResult.Failed(new IdentityError() { Description = "Resource with Name " + resource.Name + " already exists" });
                }
            }
            // The caller's object, not existingResource, is handed to the repository, and the
            // commit follows only a successful update.
            var result = await uow.IdentityResourceRepository.Update(resource);
            if (result.Succeeded)
            {
                result = await uow.Commit();
            }

            return result;
        }
    }
}
