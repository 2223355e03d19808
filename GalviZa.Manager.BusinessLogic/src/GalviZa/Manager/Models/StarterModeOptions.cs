/*
 * Carries a single flag telling whether starter mode is on.
 */
namespace GalviZa.Manager.Models
{
    public class StarterModeOptions
    {
        public bool StarterMode { get; set; }
    }
}
