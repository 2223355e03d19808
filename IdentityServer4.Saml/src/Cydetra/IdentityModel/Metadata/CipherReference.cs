/*
 * A URI plus a list of XML transform elements; the list starts empty and can be replaced only
 * inside this class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace Cydetra.IdentityModel.Metadata
{
    public class CipherReference
    {
        public Uri Uri { get; set; }

        public ICollection<XmlElement> Transforms { get; private set; } = new Collection<XmlElement>();
    }
}
