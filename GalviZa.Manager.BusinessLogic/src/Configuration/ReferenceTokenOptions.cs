namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// Reference (introspected) tokens for the console's API (section "ReferenceTokens").
/// </summary>
public class ReferenceTokenOptions
{
    public bool UseReferenceTokens { get; set; }

    /// <summary>
    /// The API resource's secret that introspection authenticates with.
    /// </summary>
    public string Secret { get; set; }
}
