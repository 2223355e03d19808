using System;
using System.Threading.Tasks;
using Duende.IdentityServer.Models;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.DuendeIdentityServer.Stores
{
    /// <summary>
    /// Class for storing Error Messages
    /// </summary>
    public class SamlErrorMessageStore : ISamlErrorMessageStore
    {
        /// <summary>
        /// Store for error messages
        /// </summary>
        private readonly Duende.IdentityServer.Stores.IMessageStore<ErrorMessage> errorMessageStore;

        /// <summary>
        /// Date Time service
        /// </summary>
        private readonly Cydetra.Saml.Services.IDateTimeService dateTimeService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlErrorMessageStore" /> class.
        /// </summary>
        /// <param name="errorMessageStore">Store for error messages</param>
        /// <param name="dateTimeService">Date Time service</param>
        /// <exception cref="System.ArgumentNullException">
        /// errorMessageStore
        /// or
        /// dateTimeService
        /// </exception>
        public SamlErrorMessageStore(Duende.IdentityServer.Stores.IMessageStore<ErrorMessage> errorMessageStore, Cydetra.Saml.Services.IDateTimeService dateTimeService)
        {
            // Both dependencies are required; a missing one fails at construction rather than on
            // the first error stored.
            this.errorMessageStore = errorMessageStore ?? throw new ArgumentNullException(nameof(errorMessageStore));
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        }

        /// <summary>
        /// Stores the error message
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public Task<string> Store(Cydetra.Saml.Models.SamlErrorMessage errorMessage)
        {
            // A null message throws rather than storing an empty error.
            if (errorMessage == null)
            {
                throw new ArgumentNullException(nameof(errorMessage));
            }

            // The SAML error is copied field by field into IdentityServer's own ErrorMessage so
            // its error page can read it back by the returned id.
            var msg = new Message<ErrorMessage>(new ErrorMessage
            {
                RequestId = errorMessage.RequestId,
                Error = errorMessage.Error,
                ErrorDescription = errorMessage.ErrorDescription
            }, dateTimeService.GetCurrentUtcDateTime().DateTime);

            // The returned string is the id the IdentityServer message store assigns, which
            // callers pass on to locate the stored error.
            return errorMessageStore.WriteAsync(msg);
        }
    }
}
