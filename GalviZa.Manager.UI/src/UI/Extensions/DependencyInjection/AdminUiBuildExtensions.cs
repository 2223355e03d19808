/*
 * Wires the AdminUI into an ASP.NET Core host. A hosted service validates the configuration and
 * runs a bootstrapper at startup. UseAdminUI checks that the configuration is registered, builds
 * the middleware pipeline, runs migrations, clears starter-mode consent and checks the licensing
 * implementations. Services are read from the builder's "application.Services" property, and the
 * middleware order puts forwarded headers, routing, authentication and authorization before the
 * endpoints and the SPA handler last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Exceptions;
using GalviZa.Manager.BusinessLogic.Features.StarterMode;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.Extensions;
using GalviZa.Manager.UI.Constants;
using GalviZa.Manager.UI.MCP;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.SpaServices.AngularCli;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace GalviZa.Manager.UI.Extensions.DependencyInjection;

public class BootstrapHostService : IHostedService
{
    private readonly IServiceScopeFactory serviceScopeFactory;

    public BootstrapHostService(IServiceScopeFactory serviceScopeFactory)
    {
        this.serviceScopeFactory = serviceScopeFactory;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // The scope and every service resolved from it are disposed when StartAsync returns, after
        // the bootstrapper has been awaited.
        using var serviceScope = serviceScopeFactory.CreateScope();
        
        var config = serviceScope.ServiceProvider.GetService<IAdminUIConfiguration>();
        // An exception from Validate propagates out of StartAsync, so the bootstrapper does not
        // run.
        config.Validate();

        await config.RunBootstrapperIfConfigured(serviceScope.ServiceProvider);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}

public static class AdminUiBuildExtensions
{
    /// <summary>
    /// Builds the request pipeline; the order of the Use calls below is the order in which
    /// middleware sees each request.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local")]
    private static IApplicationBuilder Configure(this IApplicationBuilder app, IWebHostEnvironment env)
    {
        var serviceProvider = (IServiceProvider)app.Properties["application.Services"];
        var configuration = serviceProvider.GetService<IAdminUIConfiguration>();

        try
        {
            configuration.Validate();
        }
        catch (InvalidConfigurationException e)
        {
            // Needed so that developers can access JIT pop up when debugging
            if (env.IsDevelopment()) throw;

            // Outside development, Run adds a terminal handler and the early return skips the rest
            // of the pipeline. Every request then gets a 500 page with the validation message
            // instead of reaching the app.
            app.Run(async context =>
                                  {
                                      context.Response.StatusCode = 500;
                                      var body = $"<html><body>{e.Message} - more information can be found <a href='https://www.{BusinessLogic.Constants.ContactAdminUI.GetProductsDomain(configuration.IdentityPlatform)}.example/documentation/adminui/' target='_blank'>here</a>.</body></html>";
                                      context.Response.ContentType = "text/html; charset=UTF-8";
                                      await context.Response.WriteAsync(body, Encoding.UTF8);
                                      await context.Response.Body.FlushAsync();
                                  });
            return app;
        }

        // Development shows full exception details; otherwise unhandled exceptions are re-executed
        // against the /Error path.
        if (env.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
        }
        else
        {
            app.UseExceptionHandler("/Error");
        }

        // Placed before routing and authentication so that they see the scheme, host and client
        // address taken from the forwarded headers.
        app.UseForwardedHeadersOptions(serviceProvider);
        
        app.UseLicensingMiddleware();

        // UseRouting selects the endpoint here so that authentication, authorization and the MCP
        // check can read its metadata before UseEndpoints executes it.
        app.UseRouting();

        // Used by SignIn-Automation
        app.InterceptSignInOidc();

        // This middleware should be added before MapDefaultControllerRoute method, to enable tenant aware feature.
        app.InterceptXForwardedPrefix();

        app.UseAuthentication();
        app.UseAuthorization();

        app.UseMcpAuthorization();

        // A policy that cannot be compiled answers the endpoints below with 599
        GalviZa.Manager.Authorization.EnforcerMiddleware.UseEnforcerExceptionMiddleware(app);

        app.UseEndpoints(options =>
                         {
                             // The MCP route path comes from configuration and requires the
                             // default authorization policy.
                             options.MapMcp(configuration.McpOptions.RoutePath).RequireAuthorization();

                             options.MapDefaultControllerRoute();
                         });

        app.UseSwagger();

        app.UseSwaggerUI(x => { x.SwaggerEndpoint("./AdminUI/swagger.json", "AdminUI API"); });

        if (configuration.ServeUi)
        {
            app.UseSpaStaticFiles();
        }

        app.UseContentSecurityPolicy();
        // Adds framing, MIME-sniffing and referrer headers, then passes the request on. Because it
        // is registered after the endpoints and the SPA static files, it runs only for requests
        // those earlier handlers did not answer.
        app.Use(async (context, next) =>
                {
                    context.Response.Headers.Append("X-Frame-Options", "SAMEORIGIN");
                    context.Response.Headers.Append("X-Content-Type-Options", "nosniff");
                    context.Response.Headers.Append("Referrer-Policy", "no-referrer");
                    
                    await next();
                });

        if (configuration.ServeUi)
        {
            app.UseSpa(spa =>
                       {
                           spa.Options.SourcePath = "../Shared/AdminUI";

                           // The Angular development server starts only in development, and only
                           // when the UI is not taken from the prebuilt package.
                           if (configuration is not null && !configuration.UsingAdminUiPackage && env.IsDevelopment())
                           {
                               spa.UseAngularCliServer(AngularConstants.GetNpmStart(configuration.IdentityPlatform));
                           }
                       });
        }

        return app;
    }

    /// <summary>
    /// Applies the configured forwarded headers options to the request pipeline.
    /// </summary>
    /// <param name="app"> Reference to WebApplication.</param>
    /// <param name="serviceProvider">Service provider</param>
    public static void UseForwardedHeadersOptions(this IApplicationBuilder app,
                                                                     IServiceProvider serviceProvider)
    {
        var options = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<ForwardedHeadersOptions>>().Value;
        app.UseForwardedHeaders(options);
    }

    /// <summary>
    /// Throws if any registered IAdminUiLicenseValidator or ILicenseValidationService is not the
    /// built-in type or a type derived from it. For example, one extra registration of another
    /// class makes Any return true.
    /// </summary>
    private static IApplicationBuilder ValidateLicensingImpl(this IApplicationBuilder applicationBuilder)
    {
        var serviceProvider = (IServiceProvider)applicationBuilder.Properties["application.Services"];
        var scope = serviceProvider.CreateScope();

        // The below checks that the clients haven't overridden validator or service
        if (scope.ServiceProvider.GetServices<IAdminUiLicenseValidator>().Any(x => x is not AdminUiLicenseValidator))
        {
            throw new UnexpectedLicenseValidationException(
                "Unexpected Implementations of IAdminUILicenseValidator, must only use Contoso implementation");
        }

        if (scope.ServiceProvider.GetServices<ILicenseValidationService>()
                 .Any(x => x is not LicenseValidationService))
        {
            throw new UnexpectedLicenseValidationException(
                "Unexpected Implementations of ILicenseValidationService, must only use Contoso implementation");
        }

        return applicationBuilder;
    }

    /// <summary>
    /// Entry point called on the application builder; it throws at once when no configuration
    /// service has been registered.
    /// </summary>
    public static IApplicationBuilder UseAdminUI(this IApplicationBuilder appBuilder)
    {
        var svc = (IServiceProvider)appBuilder.Properties["application.Services"];

        var config = svc.GetService<IAdminUIConfiguration>();
        if (config == null)
        {
            throw new AdminUIRegistrationException(
                "AdminUI services registration not found. Please ensure AddAdminUI has been called on your service collection.");
        }

        Configure(appBuilder, svc.GetService<IWebHostEnvironment>());

        //TryRunMigrations needs to be called before TryDeleteStarterModeConsent, as IStarterModeConsentStore is dependant on migrations being completed
        AdminUiToolExtentions.TryRunMigrations(svc);
        // Wait blocks for at most five seconds. If the deletion has not finished by then, startup
        // continues while the task keeps running. The task cannot fault, because its body catches
        // every exception.
        appBuilder.TryDeleteStarterModeConsent().Wait(5000);

        // Runs last, after migrations and consent cleanup, and throws out of UseAdminUI if the
        // licensing checks fail.
        ValidateLicensingImpl(appBuilder);

        return appBuilder;
    }

    /// <summary>
    /// Reads each environmentVariable element of web.config in the working directory into a
    /// dictionary, with the first attribute as the key and the second as the value.
    /// </summary>
    private static Dictionary<string, string> GetWebConfiguration()
    {
        var config = new Dictionary<string, string>();
        try
        {
            var doc = new XmlDocument();
            doc.Load("web.config");
            var environmentVariables = doc.GetElementsByTagName("environmentVariable");
            foreach (dynamic node in environmentVariables)
            {
                // A duplicate key makes Add throw; the catch then logs, and only the entries added
                // before the second occurrence are returned.
                config.Add(node.Attributes[0].Value, node.Attributes[1].Value);
            }
        }
        catch (Exception)
        {
            Console.WriteLine("Error: web.config was not found or could not be read");
        }

        return config;
    }

    /// <summary>
    /// Deletes the stored starter-mode consent once the license data is no longer in starter mode.
    /// Every exception is swallowed, so a missing service or a failed query leaves the consent in
    /// place.
    /// </summary>
    internal static async Task TryDeleteStarterModeConsent(this IApplicationBuilder appBuilder)
    {
        try
        {
            var svc = (IServiceProvider)appBuilder.Properties["application.Services"];

            var serviceScopeFactory = svc.GetService<IServiceScopeFactory>();

            var scope = serviceScopeFactory.CreateScope();
            var licenseValidationService = scope.ServiceProvider.GetService<ILicenseValidationService>();
            if (!(await licenseValidationService.GetLicenseData()).IsStarterMode())
            {
                var starterModeConsentStore = scope.ServiceProvider.GetService<IStarterModeConsentStore>();
                await starterModeConsentStore.DeleteConsent();
            }
        }
        catch
        {
            // ignored
        }
    }
}
