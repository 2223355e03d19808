/*
 * Exception type for audit query validation errors, with the three standard Exception
 * constructors.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
	[Serializable]
	public class AuditQueryValidationException : Exception
	{
		public AuditQueryValidationException()
		{
		}

		public AuditQueryValidationException(string message) : base(message)
		{
		}

		public AuditQueryValidationException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
