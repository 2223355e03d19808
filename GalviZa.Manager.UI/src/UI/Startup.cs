/*
 * Registers the admin UI's services and builds its request pipeline. ConfigureServices must run
 * before Configure: it stores any failure of the admin UI secret check in a field. When that field
 * is set, Configure replaces the whole pipeline with a 500 HTML page showing the failure.
 * Configuration decides the rest: the dynamic authentication flag picks Duende, Cydetra or no
 * provider store; the identity type decides whether built-in identity services are added; ServeUi
 * and UsingAdminUIPackage control static file and SPA serving.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using AdminUI.Features.DynamicAuthentication;
using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.Extensions;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.CydetraIdentityProvider;
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.Extensions;
using GalviZa.Manager.Services;
using GalviZa.Manager.UI.Configurations;
using GalviZa.Manager.UI.Extensions;
using GalviZa.Manager.UI.Middleware;
using GalviZa.Shared.Middleware;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.SpaServices.AngularCli;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;

namespace GalviZa.Manager.UI;

public class Startup
{
    /// <summary>
    /// Set only when the secret check in ConfigureServices fails; Configure reads it to choose the
    /// error-only pipeline.
    /// </summary>
    private Exception configureServiceException;
    private readonly ILogger<Startup> startUpLogger;
    private readonly IAdminUIConfiguration configuration;

    public Startup(IAdminUIConfiguration configuration)
    {
        this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

        // A logger built from its own console factory, separate from the container being
        // configured, so ConfigureServices can log before that container exists.
        var factory = LoggerFactory.Create(options => options.AddConsole());
        this.startUpLogger = factory.CreateLogger<Startup>();
    }

    public void ConfigureServices(IServiceCollection services)
    {
        // Built directly because it is needed before the container exists; the same instance is
        // registered as the singleton.
        var featureFlagService = new FeatureFlagService(configuration);
        services.AddSingleton<IFeatureFlagService>(featureFlagService);

        // None, or any value not listed here, registers no dynamic authentication services.
        switch (configuration.FeatureFlagOptions.EnableDynamicAuthentication)
        {
            case DynamicAuthFlag.None:
                break;

            case DynamicAuthFlag.Duende:
                services.AddScoped<IDynamicAuthenticationService, DynamicAuthenticationService>();
                services.AddScoped<IDynamicAuthServiceMapper<IdentityProvider>, DuendeDynamicAuthServiceMapper>();
                services.AddScoped<IDynamicAuthStore, DuendeDynamicAuthStore>();
                break;

            case DynamicAuthFlag.Cydetra:
                services.AddScoped<IDynamicAuthenticationService, DynamicAuthenticationService>();
                services.AddScoped<IDynamicAuthServiceMapper<CydetraIdentityProviderEntity>, CydetraDynamicAuthServiceMapper>();
                services.AddScoped<IDynamicAuthStore, CydetraDynamicAuthStore>();
                break;
        }

        services.AddSingleton<IDuendeDbConnectionFactory, DatabaseConnectionFromConfigFactory>();
        services.AddSingleton<IObjectPropertyComparator, ReflectionObjectPropertyComparator>();
        services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();

        services.AddSingleton<IEndSessionEndpointStore, EndSessionEndpointStore>();
        services.AddSingleton<OidcSignInMiddleware>();
        services.AddSingleton<XForwardedPrefixMiddleware>();

        services.AddScoped<IDiscoveryService, DiscoveryService>();
        services.AddScoped<IHealthCheckService, HealthCheckService>();
        services.AddScoped<IDynamicAuthUrlValidator, DynamicAuthUrlValidator>();

        services.AddHostedService<BootstrapHostService>();

        services.AddGalviZaAdmin();
        services.AddDatabaseRelatedServices(configuration);

        // Without built-in identity, only an upper-invariant lookup normalizer is registered in
        // place of the identity services.
        if (configuration.IdentityType == IdentityType.Builtin)
        {
            services.AddIdentityServices(configuration);
        }
        else
        {
            services.AddScoped<ILookupNormalizer, UpperInvariantLookupNormalizer>();
        }

        services.ConfigureAdditionalServices();
        services.AddVersionSpecificIdentityServerServices(configuration);

        services.AddAccessPolicyServices();

        services.AddSwagger();
        services.AddMvcAndFormatters();
        services.AddConfigurationSerializers();
        services.AddMemoryCache();
        services.AddAuditing(configuration);
        services.AddSaml2P(configuration);
        services.AddWsFed(configuration);
        services.AddClientImportExport();

        services.AddCors();
        services.AddResponseCompression();
        services.AddDistributedMemoryCache();
        services.AddHttpClient();
        services.AddControllers();
        services.AddAuthentication(configuration);
        services.AddAuthorization(configuration);

        services.AddSpaStaticFiles(options =>
        {
            // With the packaged admin UI, static files are served from wwwroot/admin; otherwise
            // from wwwroot.
            var root = configuration.UsingAdminUIPackage ? "/admin" : string.Empty;
            options.RootPath = $"wwwroot{root}";
        });

        services.Configure<ConfigurationOptions>(options =>
        {
            options.AuthorityUrl = configuration.AuthorityUrl;
            options.UiUrl = configuration.UIUrl;
        });

        services.AddDataProtection(configuration, startUpLogger);

        // A failed secret check does not stop startup; the failure is kept and served to every
        // request by Configure.
        try
        {
            configuration.VerifyAdminUISecret(startUpLogger);
        }
        catch (Exception e)
        {
            var more = "https://docs.example/adminui/troubleshooting/unable_to_start_ui/";
            // The message becomes an HTML page with a help link, and the original exception is
            // kept as the inner exception.
            configureServiceException = new Exception($"<html><body>{e.Message} - more information can be found <a href='{more}' target='_blank'>here</a>.</body></html>", e);
        }
    }

    public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
    {
        if (configureServiceException != null)
        {
            // Run is terminal, so no other middleware is added, and every request gets this 500
            // page.
            app.Run(async context =>
            {
                context.Response.StatusCode = 500;
                await context.Response.WriteHtmlAsync(configureServiceException.Message);
            });
        }
        else
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Outside development, unhandled exceptions re-execute the request against /Error.
                app.UseExceptionHandler("/Error");
            }

            // Only the forwarded host and scheme are applied to the request; the client address
            // header is not.
            app.UseForwardedHeaders(new ForwardedHeadersOptions
            {
                ForwardedHeaders = ForwardedHeaders.XForwardedHost | ForwardedHeaders.XForwardedProto
            });

            // Licensing runs before routing, so it sees every request before any endpoint or
            // authentication step.
            app.UseLicensingMiddleware();
            // Routing must come before authentication, authorization and endpoints so they can see
            // the matched endpoint.
            app.UseRouting();
            app.InterceptSignInOidc();
            app.InterceptXForwardedPrefix();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(options => options.MapDefaultControllerRoute());
            // Swagger comes after UseEndpoints, so it only serves requests that no controller
            // route matched.
            app.UseSwagger();
            app.UseSwaggerUI(x => x.SwaggerEndpoint("./AdminUI/swagger.json", "AdminUI API"));

            if (configuration.ServeUi)
            {
                app.UseSpaStaticFiles();
            }

            app.ConfigureCsp(env, configuration);

            // Runs only for requests that earlier middleware did not answer; it adds these headers
            // and then passes on to the SPA handler.
            app.Use(async (context, next) =>
            {
                context.Response.Headers.Append("X-Frame-Options", "SAMEORIGIN");
                context.Response.Headers.Append("X-Content-Type-Options", "nosniff");
                context.Response.Headers.Append("Referrer-Policy", "no-referrer");

                await next();
            });

            if (configuration.ServeUi)
            {
                // UseSpa is terminal and answers any request still unhandled with the SPA's entry
                // page.
                app.UseSpa(spa =>
                {
                    spa.Options.SourcePath = "AdminUI";

                    if (configuration is not null && !configuration.UsingAdminUIPackage)
                    {
                        if (env.IsDevelopment())
                        {
                            // The Angular CLI dev server starts only in development and only when
                            // the packaged UI is not in use; otherwise prebuilt files are served.
                            spa.UseAngularCliServer(npmScript: "start");
                        }
                    }
                });
            }
        }
    }
}
