namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// The feature switches as the Duende settings bind them.
/// </summary>
public class DuendeFeatureSettings : FeatureSettingsOptions
{
}
