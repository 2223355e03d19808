namespace Cydetra.Enforcer.Definitions
{
    /// <summary>
    /// The standard (OASIS XACML 3.0) categories that attributes are grouped in
    /// </summary>
    public static class AttributeCategories
    {
        public const string AccessSubject = "urn:oasis:names:tc:xacml:1.0:subject-category:access-subject";
        public const string Resource = "urn:oasis:names:tc:xacml:3.0:attribute-category:resource";
        public const string Action = "urn:oasis:names:tc:xacml:3.0:attribute-category:action";
    }
}
