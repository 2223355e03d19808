using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services;

/// <summary>
/// Validates all clients against compliance rule sets and produces a dataset for report rendering.
/// </summary>
public interface IClientComplianceValidationService
{
    /// <summary>
    /// Validates all clients and returns a compliance report.
    /// </summary>
    Task<ClientComplianceReport> ValidateAllAsync();
}

/// <inheritdoc/>
/// <remarks>
/// Fetches all clients for the currently configured identity server and resolves their rule sets from the
/// current server default.
/// </remarks>
/// <typeparam name="TClient">The client model shared by all configured identity server packages.</typeparam>
public class ClientComplianceValidationService<TClient> : IClientComplianceValidationService
{
    private readonly IBulkClientSource<TClient> clientSource;
    private readonly IClientValidationEligibilityService eligibilityService;
    private readonly IClientComplianceEvaluationService<TClient> evaluationService;
    private readonly IComplianceServerSettingsService serverSettingsService;
    private readonly IEffectiveRuleSetResolver ruleSetResolver;
    private readonly IClientComplianceReportBuilder reportBuilder;

    /// <param name="clientSource">Source for client model data across supported identity server types.</param>
    /// <param name="eligibilityService">Checks whether a client is eligible for compliance validation.</param>
    /// <param name="evaluationService">Evaluates a single client against a rule set.</param>
    /// <param name="serverSettingsService">Provides the server-level default rule set.</param>
    /// <param name="ruleSetResolver">Resolves the effective rule set for each client.</param>
    /// <param name="reportBuilder">Creates the report from evaluated client results.</param>
    public ClientComplianceValidationService(
        IBulkClientSource<TClient> clientSource,
        IClientValidationEligibilityService eligibilityService,
        IClientComplianceEvaluationService<TClient> evaluationService,
        IComplianceServerSettingsService serverSettingsService,
        IEffectiveRuleSetResolver ruleSetResolver,
        IClientComplianceReportBuilder reportBuilder)
    {
        this.clientSource = clientSource;
        this.eligibilityService = eligibilityService;
        this.evaluationService = evaluationService;
        this.serverSettingsService = serverSettingsService;
        this.ruleSetResolver = ruleSetResolver;
        this.reportBuilder = reportBuilder;
    }

    /// <inheritdoc/>
    public async Task<ClientComplianceReport> ValidateAllAsync()
    {
        var clients = await clientSource.GetAllClientsAsync();
        // Read the server default once, before the loop, so every client in this report is
        // resolved against the same value.
        var serverDefaultRef = await serverSettingsService.GetServerDefault();
        var clientResults = new List<ClientComplianceResult>();

        foreach (var entry in clients)
        {
            // Excluded clients get no result at all, so they are absent from the report and their
            // exclusion reason is dropped.
            var eligibility = await eligibilityService.CheckEligibilityAsync(entry.IsHidden, entry.IsReserved);
            if (!eligibility.IsEligible) continue;

            // The resolution goes to evaluation as is, even when no rule set applies or the chosen
            // one is not registered.
            var resolution = await ruleSetResolver.ResolveAsync(entry.ClientRuleSetSelection, serverDefaultRef);
            var result = await evaluationService.Evaluate(
                new ComplianceClientSnapshot<TClient>(entry.ClientId, entry.ClientType, entry.Client),
                resolution);

            // The snapshot carries only ClientId, ClientType and Client, so Id and ClientName are
            // copied onto the evaluator's result here.
            clientResults.Add(result with
            {
                Id = entry.Id,
                ClientName = entry.ClientName
            });
        }

        // With no clients, or none eligible, the builder receives an empty list.
        return reportBuilder.Build(clientResults);
    }
}
