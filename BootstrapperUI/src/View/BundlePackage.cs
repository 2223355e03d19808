/*
 * Holds one package's identity, versions and states. The Id, display name, upgrade and product
 * codes and bundled version come from an XML element, while the current and requested states are
 * set from outside and read by Bundle when planning.
 */
using BootstrapperUI.Model;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace BootstrapperUI.View
{
    public class BundlePackage
    {
        public string Id { get; set; }

        public string UpgradeCode { get; set; }

        public PackageState CurrentState { get; set; }

        public RequestState RequestedState { get; set; }

        public RelatedOperation RequestedOperation { get; set; }
        public Version CurrentVersion { get; set; }

        public Version BundleVersion { get; set; }

        public List<PackageFeature> Features { get; set; }


        public BundlePackage()
        {

        }

        public BundlePackage(XElement featureNode)
        {
            Features = new List<PackageFeature>();

            this.Id = featureNode.Attributes().SingleOrDefault(x => x.Name == "Package")?.Value;
            this.DisplayName = featureNode.Attributes().SingleOrDefault(x => x.Name == "DisplayName")?.Value;
            this.UpgradeCode = featureNode.Attributes().SingleOrDefault(x => x.Name == "UpgradeCode")?.Value;
            this.ProductCode = featureNode.Attributes().SingleOrDefault(x => x.Name == "ProductCode")?.Value;
            this.BundleVersion = Version.Parse(featureNode.Attributes().SingleOrDefault(x => x.Name == "Version")?.Value);

        }



        public string DisplayName { get; set; }

        public string ProductCode { get; set; }
    }

}
