/*
 * An MVC object result that carries a value and sets the response status code to 420.
 */
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.Api.Controllers
{
    public class QuotaReachedResult : ObjectResult
    {
        public new int StatusCode = 420;

        public QuotaReachedResult(object value) : base(value)
        {
            base.StatusCode = StatusCode;
        }
    }
}
