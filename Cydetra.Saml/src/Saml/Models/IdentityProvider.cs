/*
 * Holds an identity provider's entity ID, its sign-on and logout services and its signing
 * certificates, with every list starting empty rather than null.
 */
using Cydetra.AspNetCore.Authentication.Saml2p;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.Saml.Models;

public class IdentityProvider
{
    public string EntityId { get; set; }
    public List<Service> SingleSignOnService { get; set; } = new List<Service>();
    public List<Service> SingleLogoutService { get; set; } = new List<Service>();
    public List<X509Certificate2> SigningCertificates { get; set; } = new List<X509Certificate2>();
}
