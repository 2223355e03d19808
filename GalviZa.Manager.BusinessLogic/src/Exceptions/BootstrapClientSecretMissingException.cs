/*
 * Exception with only a parameterless constructor, so it carries the default Exception message.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions
{
    public class BootstrapClientSecretMissingException : Exception
    {
        public BootstrapClientSecretMissingException() { }
    }
}
