/*
 * Declares a serializable exception that has no parameterless constructor, so every instance must
 * be created with a message.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions
{
    [Serializable]
    public class WebhookStoreException : Exception
    {
        public WebhookStoreException(string message) : base(message)
        {
        }

        public WebhookStoreException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
