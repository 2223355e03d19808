/*
 * Serializable exception whose message names the certificate that could not be obtained from
 * configuration.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions
{
    [Serializable]
    public class AdminUiConfigurationCertNotfoundException : Exception
    {
        public AdminUiConfigurationCertNotfoundException(string name)
            : base($"Cannot obtain cert with name '{name}', from configuration")
        { }
    }
}
