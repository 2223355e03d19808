/*
 * Joins the shared and Duende-specific settings with the migration, feature-flag and webhook
 * options.
 */
namespace GalviZa.Manager.BusinessLogic.Configuration;

public interface IDuendeAdminUISettings : IAdminUISharedSettings, IDuendeSpecificSettings
{
    MigrationOptions MigrationOptions { get; set; }
    DuendeFeatureSettings FeatureFlagOptions { get; set; }
    DuendeWebhookOptions WebhookOptions { get; set; }
}
