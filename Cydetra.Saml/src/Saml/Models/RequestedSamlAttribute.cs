/*
 * A SAML attribute with a nullable required flag, where null leaves it unset.
 */
namespace Cydetra.Saml.Models;

public class RequestedSamlAttribute : SamlAttribute
{
    public RequestedSamlAttribute(string name) : base(name)
    {
    }

    public bool? IsRequired { get; set; }
}
