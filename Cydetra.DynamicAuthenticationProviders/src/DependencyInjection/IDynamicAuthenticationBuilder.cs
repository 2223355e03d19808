namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Hands the service collection to the store registrations (AddEntityFrameworkStore).
/// </summary>
public interface IDynamicAuthenticationBuilder
{
	IServiceCollection Services { get; }
}

public class DynamicAuthenticationBuilder : IDynamicAuthenticationBuilder
{
	public DynamicAuthenticationBuilder(IServiceCollection services)
	{
		Services = services ?? throw new ArgumentNullException(nameof(services));
	}

	public IServiceCollection Services { get; }
}
