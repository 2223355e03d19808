/*
 * Wraps one attribute value with an optional type, rejecting null, empty or whitespace-only text.
 */
using System;

namespace Cydetra.Saml.Models;

public class SamlAttributeValue
{
    public SamlAttributeValue(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentNullException("value");
        }

        Value = value;
    }

    public string Value { get; }
    public string Type { get; set; }
}
