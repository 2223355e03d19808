/*
 * Holds one attribute consuming service entry: its names, descriptions, requested attributes,
 * default flag and an index. The parameterless constructor starts every list empty, while the
 * other constructor requires a name and at least one requested attribute.
 */
using System;
using System.Collections.Generic;
using Cydetra.IdentityModel.Metadata;
using System.Linq;

namespace Cydetra.Saml.Models;

public class AttributeConsumingService
{
    public AttributeConsumingService()
    {
        ServiceNames = new List<LocalizedName>();
        ServiceDescriptions = new List<LocalizedName>();
        RequestedAttributes = new List<RequestedSamlAttribute>();
    }

    public AttributeConsumingService(LocalizedName name, IList<RequestedSamlAttribute> requestedAttributes, bool isDefault = false)
    {
        if (name == null)
        {
            throw new ArgumentNullException("name");
        }

        // An empty list is rejected the same way as null, and both throw ArgumentNullException.
        if (requestedAttributes == null || !requestedAttributes.Any())
        {
            throw new ArgumentNullException("requestedAttributes");
        }

        ServiceNames = new List<LocalizedName> { name };
        ServiceDescriptions = new List<LocalizedName>();
        // The caller's list is stored by reference, so later changes to it show through this
        // property.
        RequestedAttributes = requestedAttributes;
        IsDefault = isDefault;
    }


    internal int Index { get; set; }
    public bool IsDefault { get; set; }
    public IList<LocalizedName> ServiceNames { get; }
    public IList<LocalizedName> ServiceDescriptions { get; }
    public IList<RequestedSamlAttribute> RequestedAttributes { get; }
}
