namespace Cydetra.Enforcer.AspNetCore.PIP
{
    /// <summary>
    /// Standard attribute categories known by <see cref="Cydetra.Enforcer.AspNetCore.PIP.HttpRequestAttributeValueProvider"/>
    /// </summary>
    public static class HttpRequestAttributeCategories
    {
        /// <summary>
        /// The URL of the HTTP Request
        /// </summary>
        public const string Request = "urn:cydetra:names:enforcer:1.1:attribute-catergory:http-request";

        /// <summary>
        /// The headers in the HTTP Request
        /// </summary>
        public const string RequestHeaders = "urn:cydetra:names:enforcer:1.1:attribute-catergory:http-header";

        /// <summary>
        /// The querystring parameters of the HTTP Request
        /// </summary>
        public const string RequestQuery = "urn:cydetra:names:enforcer:1.1:attribute-catergory:http-request-query";
    }
}
