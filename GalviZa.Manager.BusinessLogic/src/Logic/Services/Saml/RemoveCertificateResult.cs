/*
 * Result of a certificate removal, pairing the service provider with a certificate thumbprint.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml
{
    public class RemoveCertificateResult
    {
        public ISamlServiceProvider Client { get; }
        public string Thumbprint { get; }

        public RemoveCertificateResult(ISamlServiceProvider client, string thumbprint)
        {
            Client = client;
            Thumbprint = thumbprint;
        }
    }
}
