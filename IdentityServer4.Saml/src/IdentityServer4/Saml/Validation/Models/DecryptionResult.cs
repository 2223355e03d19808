/*
 * Carries the outcome of a decryption: Success keeps the decrypted text, Error keeps a message,
 * and IsSuccess is true whenever no error message is set.
 */
namespace IdentityServer4.Saml.Validation.Models
{
    class DecryptionResult
    {
        public static DecryptionResult Success(string assertion)
        {
            return new DecryptionResult
            {
                DecryptedData = assertion
            };
        }
        
        public static DecryptionResult Error(string error)
        {
            return new DecryptionResult
            {
                ErrorMessage = error
            };
        }
            
        public string DecryptedData { get; set; }
        public string ErrorMessage { get; set; }

        public bool IsSuccess
        {
            // An Error built with a null message still reads as success, because only ErrorMessage
            // is checked.
            get { return ErrorMessage == null; }
        }
    }
}
