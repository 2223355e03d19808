/*
 * Holds a SAML attribute: a required non-blank name, an optional name format and friendly name,
 * and its values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydetra.Saml.Models;

public class SamlAttribute
{
    public SamlAttribute(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentNullException("name");
        }

        Name = name;
    }

    public string Name { get; }
    public string NameFormat { get; set; }
    public string FriendlyName { get; set; }
    /// <summary>
    /// This starts as an empty sequence, so readers need no null check unless a caller assigns
    /// null.
    /// </summary>
    public IEnumerable<SamlAttributeValue> AttributeValues { get; set; } = Enumerable.Empty<SamlAttributeValue>();
}
