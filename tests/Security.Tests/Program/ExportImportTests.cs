using System.Text.Json.Nodes;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.Formatters;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Security.Tests.Program;

/// <summary>
/// Export and import in the program built as its start builds it (ProgramHost): clients made by its
/// clients controller, exported to the file its export formatter writes, and that file read by its
/// import formatters and imported (validate, then complete). Starter mode refuses export and import,
/// so both run behind that check, with the authorization handler that starter mode wraps.
/// </summary>
public class ExportImportTests(ExportImportTests.Host host) : IClassFixture<ExportImportTests.Host>
{
    public sealed class Host : IAsyncLifetime
    {
        public ProgramHost Program { get; private set; } = null!;

        public async Task InitializeAsync() => Program = await ProgramHost.StartAsync();

        public async Task DisposeAsync() => await Program.DisposeAsync();
    }

    /// <summary>Creates a server-side client through the program's clients controller, then exports it: the export file's text.</summary>
    private static async Task<string> CreateAndExport(IServiceProvider services, string clientId, List<string>? scopes = null)
    {
        Assert.IsType<CreatedAtActionResult>(await services.GetRequiredService<IClientsInternalController>().Create(new CreateClientDto
        {
            ClientType = GenericClientType.ServerSide, ClientId = clientId, ClientName = "App " + clientId, AllowedScopes = scopes ?? [],
            RedirectUris = ["https://localhost/" + clientId], ClientSecrets = [new CreateSecretDto { Type = "SharedSecret", Value = "s3cret" }]
        }));
        var controller = ActivatorUtilities.CreateInstance<ExportInternalController>(services, AuditTrailTests.BehindStarterMode(services));
        var (status, contentType, file) = await AuditTrailTests.Write(await controller.ExportSpecifiedClients(clientId), services);
        Assert.Equal((200, "application/vnd.adminui.export-clients-v3+json; charset=utf-8"), (status, contentType));
        return file;
    }

    [Fact]
    public async Task A_created_client_is_exported_to_a_file_that_holds_it_and_export_is_refused_in_starter_mode()
    {
        await using var scope = host.Program.Scope();
        Assert.IsType<UnauthorizedObjectResult>(await scope.ServiceProvider.GetRequiredService<IExportInternalController>().ExportAllClients());

        var file = JsonNode.Parse(await CreateAndExport(scope.ServiceProvider, "exported"))!;

        var client = Assert.Single(file["clients"]!.AsArray())!;
        Assert.Equal(("exported", "App exported", (int)GenericClientType.ServerSide), ((string)client["clientId"]!, (string)client["clientName"]!, (int)client["clientType"]!));
        Assert.Equal("https://localhost/exported", (string)client["redirectUris"]![0]!);
        Assert.False(string.IsNullOrEmpty((string)file["metadata"]!["exportVersion"]!));
    }

    [Fact]
    public async Task An_exported_file_under_new_ids_is_validated_then_imported_and_its_client_reads_back()
    {
        await using var scope = host.Program.Scope();
        // The client's scope brings a protected resource into the file.
        var resources = scope.ServiceProvider.GetRequiredService<IProtectedResourcesInternalController>();
        Assert.IsType<CreatedAtActionResult>(await resources.Create(new CreateProtectedResourceDto { Name = "orders", DisplayName = "Orders" }));
        var resourceId = (await scope.ServiceProvider.GetRequiredService<IApiResourceService>().GetByApiResourceName("orders")).Id;
        Assert.IsType<OkResult>(await resources.AddScope(resourceId, new ScopeDto { Name = "orders.read", DisplayName = "Read orders", UserClaims = [], Properties = [] }));
        var file = JsonNode.Parse(await CreateAndExport(scope.ServiceProvider, "source", ["orders.read"]))!;
        // The source goes, so the import stays within the starter mode's client quota (the
        // bootstrap's clients and the other test's client count too).
        Assert.IsType<NoContentResult>(await scope.ServiceProvider.GetRequiredService<IClientsInternalController>().Delete("source"));
        var client = file["clients"]![0]!;
        (client["id"], client["clientId"], client["clientName"]) = (Guid.NewGuid().ToString(), "imported", "App imported");
        var controller = ActivatorUtilities.CreateInstance<ImportInternalController>(scope.ServiceProvider, AuditTrailTests.BehindStarterMode(scope.ServiceProvider));

        // Validate: the file at the top level of the body.
        var validate = (ValidateImportDto)(await new ValidateImportJsonFileInputFormatter().ReadJsonFile(file.ToJsonString(), NullLogger.Instance)).Model!;
        var results = (ValidateImportResultsDto)Assert.IsType<OkObjectResult>(await controller.ValidateImport(validate)).Value!;
        Assert.Contains(results.ImportResources, resource => resource.Identifier == "imported" && resource.ResourceState == ImportResourceState.New);

        // Complete: the same file with the chosen clients in its importConfiguration; the protected
        // resource is not listed there, so it keeps its own settings.
        file["importConfiguration"] = JsonNode.Parse("""{"clients":[{"resourceId":"imported","secrets":[{"type":"SharedSecret","value":"n3w"}]}],"protectedResources":[]}""");
        var complete = (CompleteImportDto)(await new CompleteImportJsonFileInputFormatter().ReadJsonFile(file.ToJsonString(), NullLogger.Instance)).Model!;
        Assert.IsType<OkResult>(await controller.CompleteImport(complete));

        var imported = (ClientDto)Assert.IsType<OkObjectResult>(await scope.ServiceProvider.GetRequiredService<IClientsInternalController>().GetById("imported")).Value!;
        Assert.Equal("App imported", imported.ClientName);
        Assert.Contains("https://localhost/source", imported.RedirectUris);
        Assert.Contains("orders.read", imported.AllowedScopes);
    }
}
