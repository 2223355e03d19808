/*
 * Declares a public class with only an empty parameterless constructor and no other members.
 */
using CYDETRA.Audit;

namespace GalviZa.Manager.UI
{
    public class AuditTextResources
    {
        public AuditTextResources() {}
    }
}
