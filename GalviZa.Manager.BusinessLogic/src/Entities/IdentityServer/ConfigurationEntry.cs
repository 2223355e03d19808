namespace GalviZa.Manager.BusinessLogic.Entities.IdentityServer;

/// <summary>
/// One stored console setting (the bootstrap configuration, the access policy, ...), by key.
/// </summary>
public class ConfigurationEntry
{
	public string Key { get; set; }

	public string Value { get; set; }
}
