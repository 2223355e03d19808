/*
 * Holds an uploaded certificate as a Base64 string together with its password.
 */
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace AdminUI.Features.DynamicAuthentication
{
    public class CertificateUploadDto 
    {
        public string CertBase64 { get; set; }
        public string CertPassword { get; set; }

       
    }
}
