using GalviZa.Manager.BusinessLogic.Extensions;
using GalviZa.Manager.BusinessLogic.Wrappers;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Validators;

public class BaseDatabaseValidator : IDatabaseValidator
{
	/// <summary>
	/// Set by derived types through init. It may stay null, which both dispose methods tolerate.
	/// </summary>
	protected IDbContextWrapper context { get; init; }

	/// <summary>
	/// Returns a bool indicating whether the database SAML tables
	/// exist and this implementation is SAML capable.
	/// </summary>
	/// <returns>true if SAML capable, else false</returns>
	public bool IsSamlCapable()
	{
		// Both checks query the database on every call; nothing is cached.
		return this.context.ContainsSamlTables();
	}

	/// <summary>
	/// Returns a bool indicating whether the database configuration tables
	/// exist and this implementation is configuration capable.
	/// </summary>
	/// <returns>
	/// true if configuration capable, else false
	/// </returns>
	public virtual bool IsConfigurationCapable()
	{
		return this.context.ContainsConfigEntriesTable();
	}

	public void Dispose()
	{
		context?.Dispose();
	}

	public async ValueTask DisposeAsync()
	{
		if (context != null) await context.DisposeAsync();
	}
}
