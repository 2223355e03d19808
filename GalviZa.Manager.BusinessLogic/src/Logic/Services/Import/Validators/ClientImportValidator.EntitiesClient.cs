/*
 * Validates a batch of clients for import against each other, against clients already in the
 * system, against the license quota and against the per-client validator. Null lists throw and an
 * empty batch fails outright. Otherwise every check runs and adds an IdentityResult to one list,
 * with no early exit, so the caller gets all problems at once. ValidateClients merges the errors
 * of all failed results into one failed result, or returns success when none failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;

public class ClientImportValidator : IClientImportValidator
{
    private readonly IValidator<Client> validator;
    private readonly IImportClientMapper mapper;
    private readonly ILicenseValidationService licenseValidationService;
    private readonly ILookupNormalizer normalizer;

    public ClientImportValidator(IValidator<Client> validator, IImportClientMapper mapper, ILicenseValidationService licenseValidationService, ILookupNormalizer normalizer)
    {
        this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
        this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        this.licenseValidationService = licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
    }

    public async Task<IdentityResult> ValidateClients(List<ImportExportClient> clients, List<ImportExportClient> currentSystemClients)
    {
        if(clients == null)
        {
            throw new ArgumentNullException(nameof(clients));
        }

        if(currentSystemClients == null)
        {
            throw new ArgumentNullException(nameof(currentSystemClients));
        }
        
        // An empty import is a failure here, unlike in the resource validators, which accept empty
        // lists.
        if (!clients.Any())
        {
            return IdentityResult.Failed(new IdentityError { Description = "No clients in import" });
        }

        var results = new List<IdentityResult>();

        results.Add(CheckForDuplicateClientIds(clients));
        results.Add(CheckForDuplicateClientNames(clients));
        results.Add(CheckForDuplicateExistingClientNames(clients, currentSystemClients));

        // The quota check receives only the number of clients in the import.
        if(!await licenseValidationService.IsWithinClientQuota(clients.Count))
        {
            results.Add(IdentityResult.Failed(new IdentityError { Description = "License Error: Importing clients would exceed client quota" }));
        }

        foreach(var client in clients)
        {
            // Each client is mapped to a Client with the lookup normalizer and validated one at a
            // time, awaiting each in turn.
            results.Add(await validator.Validate(mapper.MapExportClient(client, normalizer)));
        }

        if (results.Any(x => !x.Succeeded))
        {
            // Succeeded results carry no errors, so flattening all results yields only the errors
            // of the failures, in the order the checks ran.
            return IdentityResult.Failed(results.SelectMany(x => x.Errors).ToArray());
        }

        return IdentityResult.Success;
    }

    public IdentityResult CheckForDuplicateClientIds(List<ImportExportClient> clients)
    {
        // Grouping equal ids and skipping the first of each group leaves only repeats, and
        // Distinct reports each repeated id once. For example, ids [a, b, a, a] give groups
        // {a,a,a} and {b}, then [a, a], then [a]. Equality is the default string comparison, so
        // case matters.
        var duplicateClientIds = clients
            .Select(x => x.ClientId)
            .GroupBy(x => x)
            .SelectMany(x => x.Skip(1))
            .Distinct()
            .ToList();

        if (duplicateClientIds.Count > 0)
        {
            var errors = new List<IdentityError>();

            foreach (var id in duplicateClientIds)
            {
                errors.Add(new IdentityError { Description = $"Duplicate client Id '{id}' within import, client id should be unique" });
            }

            return IdentityResult.Failed(errors.ToArray());
        }

        return IdentityResult.Success;
    }

    public IdentityResult CheckForDuplicateClientNames(List<ImportExportClient> clients)
    {
        // Same grouping as for ids, applied to ClientName.
        var duplicateClientIds = clients
            .Select(x => x.ClientName)
            .GroupBy(x => x)
            .SelectMany(x => x.Skip(1))
            .Distinct()
            .ToList();

        if (duplicateClientIds.Count > 0)
        {
            var errors = new List<IdentityError>();

            foreach (var id in duplicateClientIds)
            {
                errors.Add(new IdentityError { Description = $"Duplicate client name '{id}' within import, client name should be unique" });
            }

            return IdentityResult.Failed(errors.ToArray());
        }

        return IdentityResult.Success;
    }

    /// <summary>
    /// Compares every imported client with every existing one, and a name clash counts only when
    /// the ClientIds differ, so an import carrying an existing client with its own id and name
    /// passes. Matches are not deduplicated: one imported name shared by two existing clients with
    /// other ids yields two errors.
    /// </summary>
    private IdentityResult CheckForDuplicateExistingClientNames(List<ImportExportClient> clients, List<ImportExportClient> currentSystemClients)
    {
        var duplicateClientIds = new List<string>();

        foreach(var client in clients)
        {
            foreach(var existing in currentSystemClients)
            {
                if(client.ClientId != existing.ClientId && client.ClientName == existing.ClientName)
                {
                    duplicateClientIds.Add(client.ClientName);
                }
            }
        }

        if (duplicateClientIds.Count > 0)
        {
            var errors = new List<IdentityError>();

            foreach (var id in duplicateClientIds)
            {
                errors.Add(new IdentityError { Description = $"Duplicate client name '{id}' found between import and current system, client name should be unique" });
            }

            return IdentityResult.Failed(errors.ToArray());
        }

        return IdentityResult.Success;
    }
}
