using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Linq;
using System.Xml.Linq;

namespace BootstrapperUI.Model
{
    /// <summary>
    /// An MSI feature of one of the bundle's packages, from a WixPackageFeatureInfo element of the
    /// bootstrapper application data. The engine plans the feature with RequestedState.
    /// </summary>
    public class PackageFeature
    {
        public string Id { get; set; }

        public string PackageId { get; set; }

        public BundlePackage Package { get; set; }

        /// <summary>
        /// Features are installed with their package (Local) unless changed.
        /// </summary>
        public FeatureState RequestedState { get; set; }

        public PackageFeature(XElement featureNode)
        {
            this.Id = featureNode.Attributes().SingleOrDefault(x => x.Name == "Feature")?.Value;
            this.PackageId = featureNode.Attributes().SingleOrDefault(x => x.Name == "Package")?.Value;
            this.RequestedState = FeatureState.Local;
        }
    }
}
