namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// Where data protection keys are kept and how they are protected at rest (section "DataProtection").
/// The type values are the names in DataProtectionBuilderExtensions' PersistenceTypes,
/// ProtectionTypes and CertificateTypes.
/// </summary>
public class DataProtectionOptions
{
    public PersistenceOptions Persistence { get; set; } = new();
    public ProtectionOptions Protection { get; set; } = new();

    public class PersistenceOptions
    {
        public string Type { get; set; }
        public string Location { get; set; }
        public string DbProvider { get; set; }
    }

    public class ProtectionOptions
    {
        public string Type { get; set; }
        public string KeyIdentifier { get; set; }
        public string CertificateType { get; set; }
        public string Thumbprint { get; set; }
        public string Location { get; set; }
        public string Password { get; set; }
    }
}
