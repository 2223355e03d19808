using System.Text.Json;
using AdminUI.Features.DynamicAuthentication;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.Models;
using GalviZa.Manager.Models.SAML;
using GalviZa.Manager.UI.Controllers;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using GalviZa.Manager.UI.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace Security.Tests.Program;

/// <summary>
/// SAML service providers, WS-Fed relying parties and dynamic providers in the program, behind the
/// starter mode's refusals (no licence): made through the services that the clients and dynamic
/// authentication internal controllers hand them to once authorised, and read back through the
/// program's controllers, which starter mode lets view.
/// </summary>
public class ClientProtocolsTests(ClientProtocolsTests.Host fixture) : IClassFixture<ClientProtocolsTests.Host>
{
    /// <summary>One program for the class's tests (each makes its own items).</summary>
    public sealed class Host : IAsyncLifetime
    {
        public ProgramHost Program { get; private set; } = null!;

        public async Task InitializeAsync() => Program = await ProgramHost.StartAsync();

        public async Task DisposeAsync() => await Program.DisposeAsync();
    }

    private readonly ProgramHost host = fixture.Program;

    private static async Task<string> CreateClient(IServiceProvider services, CreateClientDto client)
    {
        var factory = services.GetRequiredService<IClientServiceFactory>();
        var result = await factory.Create(client.ClientType).WizardCreate(client.ToNewGenericWizardClient());
        Assert.True(result.Succeeded, string.Join("; ", result.Errors.Select(x => x.Description)));
        return (await factory.Create().GetByClientId(client.ClientId)).Id;
    }

    // The SAML route's body as the program writes it (its MVC JSON options).
    private static async Task<JsonElement> GetSaml(IServiceProvider services, SamlServiceProviderController controller, string id)
    {
        var result = Assert.IsType<OkObjectResult>(await controller.GetServiceProviderConfiguration(id));
        var options = services.GetRequiredService<IOptions<JsonOptions>>().Value.JsonSerializerOptions;
        return JsonSerializer.SerializeToElement(result.Value, options);
    }

    [Fact]
    public async Task A_saml_service_provider_is_read_back_with_its_endpoints_and_edited_and_starter_mode_refuses_its_settings()
    {
        await using var scope = host.Scope();
        var services = scope.ServiceProvider;
        var id = await CreateClient(services, new SamlCreateClientDto
        {
            ClientType = GenericClientType.Saml, ClientId = "sp1", ClientName = "SP one",
            ACSEndpoint = "https://sp1.localhost/acs", ACSBindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"
        });
        var controller = ActivatorUtilities.CreateInstance<SamlServiceProviderController>(services);

        var acs = (await GetSaml(services, controller, id)).GetProperty("assertionConsumerServices").EnumerateArray().Single();
        Assert.Equal("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", acs.GetProperty("binding").GetString());
        Assert.Equal("https://sp1.localhost/acs", acs.GetProperty("location").GetString());

        // The PUT's body, bound as the program binds it, with the endpoint moved: starter mode refuses
        // the route (401), so it is saved as the route does once authorised.
        var body = (await GetSaml(services, controller, id)).GetRawText().Replace("https://sp1.localhost/acs", "https://sp1.localhost/acs2");
        var update = JsonSerializer.Deserialize<UpdateSamlServiceProviderDTO>(body, services.GetRequiredService<IOptions<JsonOptions>>().Value.JsonSerializerOptions);
        Assert.IsType<UnauthorizedObjectResult>(await controller.UpdateServiceProviderConfiguration(id, update));
        var updated = await services.GetRequiredService<IConfigureSamlServiceProvider>().UpdateServiceProviderForClient(new ServiceProviderMapper().MapToServiceModel(id, update));
        // The reported original holds the stored settings, the same as the settings that were sent.
        Assert.Equal((update!.RequireSamlMessageDestination, update.AllowIdpInitiatedSso, update.NameIdentifierFormat, update.ArtifactDeliveryBindingType),
            (updated.Previous.RequireSamlMessageDestination, updated.Previous.AllowIdpInitiatedSso, updated.Previous.NameIdentifierFormat, updated.Previous.ArtifactDeliveryBindingType));

        acs = (await GetSaml(services, controller, id)).GetProperty("assertionConsumerServices").EnumerateArray().Single();
        Assert.Equal("https://sp1.localhost/acs2", acs.GetProperty("location").GetString());
        Assert.Equal("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", acs.GetProperty("binding").GetString());
    }

    [Fact]
    public async Task A_ws_fed_relying_party_is_read_back()
    {
        await using var scope = host.Scope();
        var services = scope.ServiceProvider;
        var id = await CreateClient(services, new WsFedCreateClientDto { ClientType = GenericClientType.WsFed, ClientId = "urn:rp1", ClientName = "RP one" });

        var result = await services.GetRequiredService<IWsFedRelyingPartyInternalController>().GetRelyingParty(id);

        Assert.Equal("urn:rp1", Assert.IsType<WsFedRelyingPartyDto>(Assert.IsType<OkObjectResult>(result).Value).Realm);
    }

    [Fact]
    public async Task A_dynamic_oidc_provider_is_read_back_through_the_duende_store()
    {
        await using var scope = host.Scope();

        await DynamicProviders.CreateAndReadBack(scope.ServiceProvider);
    }
}

/// <summary>
/// The program with dynamic providers kept by the Cydetra store (FeatureFlags:EnableDynamicAuthentication
/// = Cydetra), its table made by <c>-migrate CydetraDynamicAuth</c>.
/// </summary>
public class CydetraDynamicProvidersTests : IAsyncLifetime
{
    private ProgramHost host = null!;

    public async Task InitializeAsync()
    {
        host = await ProgramHost.StartAsync(("FeatureFlags:EnableDynamicAuthentication", "Cydetra"));
        host.App.RunMigrations(MigrationType.CydetraDynamicAuth);
    }

    public async Task DisposeAsync() => await host.DisposeAsync();

    [Fact]
    public async Task A_dynamic_oidc_provider_is_read_back_through_the_cydetra_store_and_starter_mode_refuses_the_routes()
    {
        await using var scope = host.Scope();

        await DynamicProviders.CreateAndReadBack(scope.ServiceProvider);

        var controller = scope.ServiceProvider.GetRequiredService<GalviZa.Manager.UI.Controllers.Internal.IDynamicAuthenticationInternalController>();
        Assert.IsType<OkObjectResult>(await controller.Validate());
        Assert.IsType<UnauthorizedObjectResult>(await controller.Get());
        Assert.IsType<UnauthorizedObjectResult>(await controller.GetByScheme("corp"));
        Assert.IsType<UnauthorizedObjectResult>(await controller.GetDiscDoc("https://idp.localhost"));
    }
}

internal static class DynamicProviders
{
    /// <summary>
    /// An OIDC provider made from the route's body (DynamicAuthenticationDto) through the dynamic
    /// authentication service the program registers for its flag, then found by scheme and listed.
    /// </summary>
    public static async Task CreateAndReadBack(IServiceProvider services)
    {
        var service = services.GetRequiredService<IDynamicAuthenticationService>();
        var dto = new DynamicAuthenticationDto
        {
            Scheme = "corp", DisplayName = "Corp", Type = DynamicAuthenticationType.OIDC,
            Options = """{"authority":"https://idp.localhost","clientId":"corp-app","clientSecret":"corp-secret","scope":["openid","profile"]}"""
        };

        await service.Create(dto.ToModel());
        await Assert.ThrowsAsync<DynamicAuthenticationAlreadyExistsException>(() => service.Create(dto.ToModel()));

        var found = await service.GetByScheme("corp");
        Assert.Equal(("Corp", "https://idp.localhost", "corp-app"), (found.DisplayName, found.OidcOptions.Authority, found.OidcOptions.ClientId));
        Assert.Contains("profile", found.OidcOptions.Scope);
        Assert.Equal("corp", (await service.Get(1, 10, null)).Results.Single().Scheme);
    }
}
