using Cydetra.Audit;

namespace GalviZa.Manager.UI
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    public class AuditTextResources
    {
        public AuditTextResources() {}
    }
}
