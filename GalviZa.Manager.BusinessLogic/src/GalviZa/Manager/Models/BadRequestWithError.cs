/*
 * Wraps a BadRequestError in MVC's 400 result, so an action can return an error code, a message
 * and optional replacement arguments as the response body.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.Models;

public class BadRequestWithError : BadRequestObjectResult
{
    /// <summary>
    /// With no code given, the error code becomes "UnknownError".
    /// </summary>
    public BadRequestWithError(string errorBody) : base(new BadRequestError("UnknownError", errorBody))
    {
    }

    public BadRequestWithError(string errorCode, string errorBody) : base(new BadRequestError(errorCode, errorBody))
    {
    }

    public BadRequestWithError(string errorCode, string errorBody, List<string> replacementStrings)
        : base(new BadRequestError(errorCode, errorBody, replacementStrings))
    {
    }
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
        // The two-argument constructor yields an empty list; the three-argument one stores the
        // caller's list as given, null included.
        ReplacementArgs = new List<string>();
    }

    public BadRequestError(string errorCode, string errorMessage, List<string> replacementArgs)
    {
        ErrorCode = errorCode;
        ErrorMessage = errorMessage;
        ReplacementArgs = replacementArgs;
    }
}
