/*
 * Exception type for admin UI registration failures, with an optional message.
 */
namespace GalviZa.Manager.BusinessLogic.Configuration;

public class AdminUIRegistrationException : Exception
{
	public AdminUIRegistrationException():base()
	{

	}

	public AdminUIRegistrationException(string message):base(message)
	{

	}
}
