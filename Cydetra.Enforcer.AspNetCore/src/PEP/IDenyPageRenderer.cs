using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.AspNetCore.PEP
{
    /// <summary>
    /// Produced for rendering a deny/advice response via a view-like project of a view/model
    /// </summary>
    public interface IDenyPageRenderer
    {
        /// <summary>
        /// The view path and model come from a DenyViewResult. The status code is already set
        /// before this is called.
        /// </summary>
        Task Render(HttpContext context, string viewPath, object model);
    }
}
