/*
 * Checks a batch of clients to be imported and folds every problem into a single IdentityResult.
 * ValidateClients runs the duplicate checks within the import and against the clients already in
 * the system, asks the license service whether the import's count fits the quota, then maps each
 * client to a Client and runs the injected validator on it. All results are collected before
 * deciding, so the caller sees every error at once rather than only the first one.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators
{
    public class ClientImportValidator : IClientImportValidator
    {
        private readonly IValidator<Client> validator;
        private readonly IImportClientMapper mapper;
        private readonly ILicenseValidationService licenseValidationService;
        private readonly ILookupNormalizer normalizer;

        public ClientImportValidator(IValidator<Client> validator, IImportClientMapper mapper,
            ILicenseValidationService licenseValidationService, ILookupNormalizer normalizer)
        {
            this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.licenseValidationService = licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        }

        /// <summary>
        /// Both lists must be non-null; an empty import fails at once without consulting the
        /// license service or the validator.
        /// </summary>
        public async Task<IdentityResult> ValidateClients(List<ImportExportClient> clients,
            List<ImportExportClient> currentSystemClients)
        {
            if (clients == null) throw new ArgumentNullException(nameof(clients));
            if (currentSystemClients == null) throw new ArgumentNullException(nameof(currentSystemClients));

            if (!clients.Any())
            {
                return IdentityResult.Failed(new IdentityError() { Description = $"No clients in import"});
            }

            List<IdentityResult> results = new();

            results.Add(CheckForDuplicateClientIds(clients));
            results.Add(CheckForDuplicateClientNames(clients));
            results.Add(CheckForDuplicateExistingClientNames(clients, currentSystemClients));

            // Only the size of the import is passed to the quota check, not the number of current
            // system clients.
            if (!await this.licenseValidationService.IsWithinClientQuota(clients.Count))
            {
                results.Add(IdentityResult.Failed(new IdentityError() { Description = $"License Error: Importing clients would exceed client quota" }));
            }

            // Every client is validated even when earlier checks already failed; each is mapped
            // with the normalizer first, and the awaits run one after another.
            foreach (var importClient in clients)
            {
                results.Add(await this.validator.Validate(this.mapper.MapExportClient(importClient, normalizer)));
            }

            // Successful results carry no errors, so flattening yields failures in the order the
            // checks ran: duplicate ids, duplicate names, clashes with the system, quota, then
            // per-client errors.
            if (results.Any(x => !x.Succeeded))
            {
                return IdentityResult.Failed(results.SelectMany(x => x.Errors).ToArray());
            }
            else
            {
                return IdentityResult.Success;
            }
        }

        public IdentityResult CheckForDuplicateClientIds(List<ImportExportClient> clients)
        {
            // Keeps everything after the first item in each group, then Distinct reports each
            // repeated id once. Example: ids a, b, a, a give groups a:[a,a,a] and b:[b]; Skip(1)
            // leaves a, a; Distinct gives [a], so one error.
            var duplicateIds = clients.Select(x => x.ClientId).GroupBy(x => x).SelectMany(x => x.Skip(1))
                .Distinct().ToList();

            if (duplicateIds.Count != 0)
            {
                List<IdentityError> errors = new();
                foreach (var err in duplicateIds)
                {
                    errors.Add(new IdentityError() { Description = $"Duplicate client Id '{err}' within import, client id should be unique" });
                }
                return IdentityResult.Failed(errors.ToArray());
            }

            return IdentityResult.Success;
        }

        public IdentityResult CheckForDuplicateClientNames(List<ImportExportClient> clients)
        {
            // Same grouping as the id check but on names, using ordinary string equality, so names
            // that differ only by case are not treated as duplicates.
            var duplicateIds = clients.Select(x => x.ClientName).GroupBy(x => x).SelectMany(x => x.Skip(1))
                .Distinct().ToList();

            if (duplicateIds.Count != 0)
            {
                List<IdentityError> errors = new();
                foreach (var err in duplicateIds)
                {
                    errors.Add(new IdentityError() { Description = $"Duplicate client name '{err}' within import, client name should be unique" });
                }
                return IdentityResult.Failed(errors.ToArray());
            }

            return IdentityResult.Success;
        }

        /// <summary>
        /// Compares every import client with every system client. A name clash counts only when the
        /// client ids differ, so re-importing a client with its own id and name passes.
        /// </summary>
        private IdentityResult CheckForDuplicateExistingClientNames(List<ImportExportClient> clients,
            List<ImportExportClient> currentSystemClients)
        {
            List<string> duplicates = new();
            foreach (var client in clients)
            {
                foreach (var systemClient in currentSystemClients)
                {
                    if (client.ClientId != systemClient.ClientId)
                    {
                        if (client.ClientName == systemClient.ClientName)
                        {
                            // No de-duplication here: a name matching two system clients with
                            // other ids, or shared by two import clients, is reported once per
                            // matching pair.
                            duplicates.Add(client.ClientName);
                        }
                    }
                }
            }

            if (duplicates.Count != 0)
            {
                List<IdentityError> errors = new();
                foreach (var err in duplicates)
                {
                    errors.Add(new IdentityError() { Description = $"Duplicate client name '{err}' found between import and current system, client name should be unique" });
                }
                return IdentityResult.Failed(errors.ToArray());
            }

            return IdentityResult.Success;
        }
    }
}
