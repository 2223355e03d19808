/*
 * Settings that tell the beta bootstrap where the sample client is hosted.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Options
{
    public class BetaBootstrapConfiguration
    {
        public string ClientUrl { get; set; }
        public string UiUrl { get; set; } = "http://localhost:5000";
    }
}
