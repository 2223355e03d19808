/*
 * Holds an endpoint address that must be absolute at construction, plus a list of XML detail
 * elements that starts empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Xml;

namespace Cydetra.IdentityModel.Metadata
{
    public class EndpointReference
    {
        public EndpointReference(string uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // new Uri throws UriFormatException on text it cannot parse; otherwise the check below
            // rejects a relative result.
            Uri = new Uri(uri);

            if (!Uri.IsAbsoluteUri)
            {
                throw new ArgumentException("Must be an absolute URI", nameof(uri));
            }
        }

        public Uri Uri { get; set; }

        public ICollection<XmlElement> Details { get; } = new Collection<XmlElement>();
    }
}
