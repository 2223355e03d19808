/*
 * Result of a user import: the users created, an error message, and the bytes of a file holding
 * the failed imports.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
	public class ImportUsersFromFileResult
	{
		/// <summary>
		/// Starts as an empty list rather than null.
		/// </summary>
		public List<User> CreatedUsers { get; set; } = new List<User>();

		public string Error { get; set; }

		public byte[] FailedImportsFile { get; set; }
	}
}
