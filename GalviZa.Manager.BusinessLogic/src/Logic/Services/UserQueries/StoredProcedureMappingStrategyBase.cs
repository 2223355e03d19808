/*
 * Base class for strategies that turn a DbDataReader result set into a sequence of T. It supplies
 * the column names that the user result set is read by. These are the identity columns plus first
 * and last names, their normalized forms, and the blocked and deleted flags. It also supplies a
 * list that subclasses can fill while reading rows. The read itself is left entirely to
 * MapFromResultSet in each subclass.
 */
using GalviZa.Manager.BusinessLogic.Shared.Models;
using System.Data.Common;
using System.Linq.Expressions;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;

public abstract class StoredProcedureMappingStrategyBase<T> : IStoredProcedureMappingStrategy<T>
{
	/// <summary>
	/// Subclasses look up reader columns with these names, so the names must match the columns of
	/// the result set.
	/// </summary>
	protected const string IdColumnName = "Id";
	protected const string ConcurrencyStampColumnName = "ConcurrencyStamp";
	protected const string AccessFailedCountColumnName = "AccessFailedCount";
	protected const string EmailColumnName = "Email";
	protected const string EmailConfirmedColumnName = "EmailConfirmed";
	protected const string FirstNameColumnName = "FirstName";
	protected const string LastNameColumnName = "LastName";
	protected const string IsBlockedColumnName = "IsBlocked";
	protected const string IsDeletedColumnName = "IsDeleted";
	protected const string LockoutEnabledColumnName = "LockoutEnabled";
	protected const string LockoutEndColumnName = "LockoutEnd";
	protected const string NormalizedEmailColumnName = "NormalizedEmail";
	protected const string NormalizedFirstNameColumnName = "NormalizedFirstName";
	protected const string NormalizedLastNameColumnName = "NormalizedLastName";
	protected const string NormalizedUserNameColumnName = "NormalizedUserName";
	protected const string PasswordHashColumnName = "PasswordHash";
	protected const string PhoneNumberColumnName = "PhoneNumber";
	protected const string PhoneNumberConfirmedColumnName = "PhoneNumberConfirmed";
	protected const string SecurityStampColumnName = "SecurityStamp";
	protected const string TwoFactorEnabledColumnName = "TwoFactorEnabled";
	protected const string UserNameColumnName = "UserName";

	/// <summary>
	/// Each strategy instance starts with its own empty list. The base never clears it, so the list
	/// holds whatever a subclass adds over the instance's lifetime.
	/// </summary>
	protected IList<T> Users = new List<T>();

	protected StoredProcedureMappingStrategyBase()
	{
	}
	/// <summary>
	/// Receives an open reader. Advancing through the rows and building each T is left to the
	/// subclass.
	/// </summary>
	public abstract Task<IEnumerable<T>> MapFromResultSet(DbDataReader reader);
}
