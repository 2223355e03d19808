/*
 * Exceptions with no extra data that are thrown when starter mode preconditions fail: a license
 * that is not starter, a caller who is not an administrator, or a user who is deleted or blocked.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Features.StarterMode
{
    public class NotStarterLicenseException : Exception
    {
        public NotStarterLicenseException()
        {
        }
    }

    public class NonAdminUserException : Exception
    {
        public NonAdminUserException()
        {
        }
    }

    public class UserIsMarkedAsDeletedException : Exception
    {
        public UserIsMarkedAsDeletedException()
        {
        }
    }

    public class UserIsMarkedAsBlockedException : Exception
    {
        public UserIsMarkedAsBlockedException()
        {
        }
    }
}
