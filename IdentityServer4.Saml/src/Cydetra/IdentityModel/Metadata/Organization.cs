/*
 * Holds an organization's names, display names and URLs, each kept as a collection of localized
 * entries that exists from construction.
 */
namespace Cydetra.IdentityModel.Metadata
{
    public class Organization
    {
        public LocalizedEntryCollection<LocalizedName> Names { get; } = new LocalizedEntryCollection<LocalizedName>();
        public LocalizedEntryCollection<LocalizedName> DisplayNames { get; } = new LocalizedEntryCollection<LocalizedName>();
        public LocalizedEntryCollection<LocalizedUri> Urls { get; } = new LocalizedEntryCollection<LocalizedUri>();
    }
}
