/*
 * Holds the result of parsing a user import file: an overall error, a failure file as bytes, and a
 * list of UserToImportResult entries. Each entry carries names, username, email, role names, claim
 * values, unmapped values and its own errors. ToUser converts an entry into a User.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
	public class ParsedUserImportFile
	{
		public string Error { get; set; }
		public byte[] FailureFile { get; set; }
		public List<UserToImportResult> UsersToImport { get; set; } = new();
	}

	public class UserToImportResult
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Username { get; set; }
		public string Email { get; set; }
		public List<string> Roles { get; set; } = new();
		public IDictionary<string, string[]> Claims { get; set; } = new Dictionary<string, string[]>();
		public IDictionary<string, string[]> NonMappedValues { get; set; } = new Dictionary<string, string[]>();
		public List<string> Errors { get; set; } = new();

		/// <summary>
		/// Flattens Claims into one Claim per value. For example, {"dept": ["a","b"]} yields two
		/// Claims of type "dept". Roles, NonMappedValues and Errors are not copied.
		/// </summary>
		public User ToUser()
		{
			return new()
			{
				FirstName = this.FirstName,
				LastName = this.LastName,
				Username = this.Username,
				Email = this.Email,
				Claims = this.Claims.SelectMany(kvp => kvp.Value.Select(value => new Claim(kvp.Key, value))).ToList()
			};
		}
	}
}
