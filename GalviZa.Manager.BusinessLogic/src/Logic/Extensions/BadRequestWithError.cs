/*
 * Produces HTTP 400 responses whose body is a structured error object. BadRequestWithError passes
 * a BadRequestError to the MVC BadRequestObjectResult base, and that error carries a code, a
 * message and optional replacement arguments.
 */
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Logic.Extensions
{
    public class BadRequestWithError : BadRequestObjectResult
    {
        public BadRequestWithError(string errorCode, string errorBody)
            : base(new BadRequestError(errorCode, errorBody)) { }

        public BadRequestWithError(string errorCode, string errorBody, List<string> replacementStrings)
            : base(new BadRequestError(errorCode, errorBody, replacementStrings)) { }
    }

    public class BadRequestError
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public List<string> ReplacementArgs { get; set; }

        public BadRequestError(string errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            // Defaults to an empty list rather than null when no replacement arguments are
            // supplied.
            ReplacementArgs = new List<string>();
        }

        public BadRequestError(string errorCode, string errorMessage, List<string> replacementArgs)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            ReplacementArgs = replacementArgs;
        }
    }
}
