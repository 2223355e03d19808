/*
 * Configuration exception for a duplicate certificate, which can be created with or without a
 * message.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml
{
    public class DuplicateCertificateException : ConfigureSamlServiceProviderException
    {
        public DuplicateCertificateException()
        {
        }

        public DuplicateCertificateException(string message) : base(message)
        {
        }
    }
}
