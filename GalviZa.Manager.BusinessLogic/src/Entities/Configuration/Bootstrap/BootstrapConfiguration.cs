/*
 * Holds a single flag that controls the default-user bootstrap.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Configuration.Bootstrap
{
    public class BootstrapConfiguration
    {
        public bool PreventDefaultUserBootstrap { get; set; }
    }
}
