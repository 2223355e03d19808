/*
 * Bundles a user state with a set of advanced filters and gives the pair value equality. Two
 * instances are equal when their Active, Blocked and Deleted flags and their SearchOnClaimValue
 * match. Other members of either object are ignored.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Cydetra.CustomIdentity.Models;
using System.Runtime.CompilerServices;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;

public class AdvancedFilterStoredProcedure
{
	private UserState state { get; }
	private AdvancedFilters filters { get; }


	public AdvancedFilterStoredProcedure(UserState state, AdvancedFilters filters)
	{
		// Both arguments are required because Equals and GetHashCode read their members without
		// null checks.
		ArgumentNullException.ThrowIfNull(state, nameof(state));
		ArgumentNullException.ThrowIfNull(filters, nameof(filters));
		this.state = state;
		this.filters = filters;
	}

	public override bool Equals(object obj)
	{
		var instance = obj as AdvancedFilterStoredProcedure;
		return instance != null
			&& this.state.Active == instance.state.Active
			&& this.state.Blocked == instance.state.Blocked
			&& this.state.Deleted == instance.state.Deleted
			&& this.filters.SearchOnClaimValue == instance.filters.SearchOnClaimValue;
	}

	/// <summary>
	/// Mixes the same four values that Equals compares, so equal instances always get equal hash
	/// codes.
	/// </summary>
	public override int GetHashCode()
	{
		// Repeated multiplication can overflow int, and unchecked makes it wrap instead of
		// throwing.
		unchecked
		{
			var hashCode = state.Active.GetHashCode();
			hashCode = (hashCode * 397) ^ state.Blocked.GetHashCode();
			hashCode = (hashCode * 397) ^ state.Deleted.GetHashCode();
			hashCode = (hashCode * 397) ^ filters.SearchOnClaimValue.GetHashCode();
			return hashCode;
		}
	}
}
