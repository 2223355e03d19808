/*
 * Describes one SAML service endpoint: its binding, location, default flag and index.
 */
using System;

namespace GalviZa.Manager.Models.SAML
{
    public class SamlServiceDTO
    {
        public string Binding;
        public string Location;
        public bool IsDefault;
        public int Index;
    }
}
