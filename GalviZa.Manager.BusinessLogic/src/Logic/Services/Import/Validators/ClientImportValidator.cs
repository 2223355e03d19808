/*
 * Validates a batch of clients before import. ValidateClients rejects null lists and fails an
 * empty batch at once. Otherwise it gathers results from three duplicate checks, a license quota
 * check on the batch size, and the injected validator run on each client after mapping it to a
 * Client entity. All errors are merged into one failed result, so the caller sees every problem
 * together rather than only the first.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;

public class ClientImportValidator : IClientImportValidator
{
    private readonly IValidator<Entities.Services.Client> validator;

    private readonly IImportClientMapper mapper;

    private readonly Licensing.ILicenseValidationService licenseValidationService;

    private readonly ILookupNormalizer normalizer;

    public ClientImportValidator(IValidator<Entities.Services.Client> validator, IImportClientMapper mapper, Licensing.ILicenseValidationService licenseValidationService, ILookupNormalizer normalizer)
    {
        this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
        this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        this.licenseValidationService = licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
    }

    public async Task<IdentityResult> ValidateClients(List<ImportExportClient> clients, List<ImportExportClient> currentSystemClients)
    {
        if (clients == null)
        {
            throw new ArgumentNullException(nameof(clients));
        }

        if (currentSystemClients == null)
        {
            throw new ArgumentNullException(nameof(currentSystemClients));
        }

        // An empty import fails with a single error before any duplicate, license or per-client
        // check runs.
        if (!clients.Any())
        {
            return IdentityResult.Failed(new IdentityError()
            {
                Description = "No clients in import"
            });
        }

        var results = new List<IdentityResult>
        {
            this.CheckForDuplicateClientIds(clients),

            this.CheckForDuplicateClientNames(clients),

            this.CheckForDuplicateExistingClientNames(clients, currentSystemClients),
        };

        // Only the number of imported clients is passed, and existing clients are not subtracted
        // here.
        if (!await this.licenseValidationService.IsWithinClientQuota(clients.Count))
        {
            results.Add(IdentityResult.Failed(new IdentityError()
            {
                Description = "License Error: Importing clients would exceed client quota"
            }));
        }

        // Every client is mapped with the lookup normalizer and validated, even after earlier
        // checks have failed.
        foreach (var c in clients)
        {
            results.Add(await this.validator.Validate(this.mapper.MapExportClient(c, this.normalizer)));
        }

        if (results.Any(x => !x.Succeeded))
        {
            // Errors keep check order: duplicate ids, duplicate names, clashes with existing
            // names, license, then per-client errors.
            return IdentityResult.Failed(results.SelectMany(x => x.Errors).ToArray());
        }

        return IdentityResult.Success;
    }

    public IdentityResult CheckForDuplicateClientIds(List<ImportExportClient> clients)
    {
        // Grouping and then skipping the first item of each group leaves only repeats, and
        // Distinct reports each repeated id once; for example, ids A, B, A, A give a single error
        // for A.
        var duplicateClientIds = clients.Select(x => x.ClientId).GroupBy(x => x).SelectMany(x => x.Skip(1)).Distinct().ToList();
        if (duplicateClientIds.Count == 0)
        {
            return IdentityResult.Success;
        }

        var errors = new List<IdentityError>();
        foreach (var duplicateClientId in duplicateClientIds)
        {
            errors.Add(new()
            {
                Description = "Duplicate client Id '" + duplicateClientId + "' within import, client id should be unique"
            });
        }

        return IdentityResult.Failed(errors.ToArray());
    }

    public IdentityResult CheckForDuplicateClientNames(List<ImportExportClient> clients)
    {
        // Same repeat detection as for ids, applied to ClientName; GroupBy also groups null names,
        // so two clients without a name count as a duplicate.
        var duplicateClientNames = clients.Select(x => x.ClientName)
            .GroupBy(x => x)
            .SelectMany(x => x.Skip(1))
            .Distinct().ToList();

        if (duplicateClientNames.Count == 0)
        {
            return IdentityResult.Success;
        }

        var errors = new List<IdentityError>();
        foreach (var duplicateClientName in duplicateClientNames)
        {
            errors.Add(new()
            {
                Description = "Duplicate client name '" + duplicateClientName + "' within import, client name should be unique"
            });
        }

        return IdentityResult.Failed(errors.ToArray());
    }

    private IdentityResult CheckForDuplicateExistingClientNames(List<ImportExportClient> clients, List<ImportExportClient> currentSystemClients)
    {
        var duplicateExistingClientNames = new List<string>();

        foreach (var client in clients)
        {
            foreach (var currentSystemClient in currentSystemClients)
            {
                // A name clash counts only against an existing client with a different ClientId,
                // so re-importing a client under its own id keeps its name without error.
                if (client.ClientId != currentSystemClient.ClientId)
                {
                    if (client.ClientName == currentSystemClient.ClientName)
                    {
                        // Names are not de-duplicated, so one imported name that matches two other
                        // existing clients adds two identical errors.
                        duplicateExistingClientNames.Add(client.ClientName);
                    }
                }
            }
        }

        if (duplicateExistingClientNames.Count == 0)
        {
            return IdentityResult.Success;
        }

        var errors = new List<IdentityError>();
        foreach (var duplicateClientName in duplicateExistingClientNames)
        {
            errors.Add(new()
            {
                Description = $"Duplicate client name '{duplicateClientName}' found between import and current system, client name should be unique"
            });
        }

        return IdentityResult.Failed(errors.ToArray());
    }
}
