// Cydetra.Saml: a web app that signs users in with the SAML2P handler (a cookie and the saml2p
// scheme, registered by AddSaml2p). It serves on 127.0.0.1:5210, asks itself once for its SP
// metadata and once for a page that challenges the scheme, prints both answers, and stops.
// The handler checks its licence on every request; no key is valid here, so both are refused.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Diagnostics;

const string url = "http://127.0.0.1:5210";
using var rsa = RSA.Create(2048);
var idpCertificate = new CertificateRequest("CN=idp.localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(url);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.AddAuthentication(o =>
    {
        o.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;
        o.DefaultChallengeScheme = "saml2p";
    })
    .AddCookie()
    .AddSaml2p("saml2p", o =>
    {
        o.Licensee = "Security";
        o.LicenseKey = builder.Configuration["LicenseKey"] ?? "none";
        o.ServiceProviderOptions = new SpOptions { EntityId = $"{url}/saml" };
        o.IdentityProviderOptions = new IdpOptions
        {
            EntityId = "https://idp.localhost",
            SingleSignOnEndpoint = new SamlEndpoint("https://idp.localhost/saml/sso", SamlBindingTypes.HttpRedirect),
            SigningCertificates = { idpCertificate }
        };
    });

var app = builder.Build();
app.UseExceptionHandler(error => error.Run(context =>
{
    var exception = context.Features.Get<IExceptionHandlerFeature>()!.Error;
    return context.Response.WriteAsync($"{exception.GetType().FullName}: {exception.Message}");
}));
app.UseAuthentication();
app.MapGet("/signin", () => Results.Challenge(new AuthenticationProperties { RedirectUri = "/" }));
await app.StartAsync();

using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(url) };
foreach (var path in new[] { "/saml", "/signin" })
{
    using var response = await client.GetAsync(path);
    Console.WriteLine($"GET {path}: {(int)response.StatusCode} {response.Headers.Location}{await response.Content.ReadAsStringAsync()}");
}

await app.StopAsync();
