/*
 * Renders a Razor view, found by its path, straight into the HTTP response body for a deny page,
 * outside any controller action. It builds a minimal MVC context for this: empty route data, a
 * blank controller descriptor, empty model metadata and a NullTempDataDictionary. The caller
 * passes the view model in, and the status code is set before this runs. After rendering, the body
 * is flushed and closed, so nothing more can be written to the response.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.AspNetCore.PEP
{
    /// <summary>
    /// Handles the rendering of the Deny view produced by a Razor projection - i.e. <see cref="RazorUnresolvedAdviceDenyHandler{T}"/>
    /// </summary>
    public class RazorRenderer : IDenyPageRenderer
    {
        /// <summary>
        /// The view engine used to locate declared view paths and obtain renderers
        /// </summary>
        private readonly IRazorViewEngine viewEngine;
        
        /// <summary>
        /// Options for the MVC configuration in use by the host
        /// </summary>
        private readonly IOptions<MvcViewOptions> mvcOptions;

        public RazorRenderer(IRazorViewEngine viewEngine, IOptions<MvcViewOptions> mvcOptions)
        {
            this.viewEngine = viewEngine;
            this.mvcOptions = mvcOptions;
        }

        /// <inheritdoc/>
        public async Task Render(HttpContext context, string viewPath, object model)
        {
            // The view path is resolved with no executing file path and not as a main page, so it
            // must be locatable from viewPath alone.
            var viewEngineResult = this.viewEngine.GetView(null, viewPath, false);
            // The writer wraps the response body directly, so the view's output is streamed to the
            // client as it is produced.
            var streamWriter = new StreamWriter(context.Response.Body);

            try
            {
                // An ActionContext with empty RouteData and a blank ControllerActionDescriptor
                // meets ViewContext's constructor requirements when there is no routed action.
                var controllerContext = new ControllerContext(new ActionContext(context, new RouteData(), new ControllerActionDescriptor()));
                var viewContext = new ViewContext(
                    controllerContext,
                    viewEngineResult.View,
                    new ViewDataDictionary(new EmptyModelMetadataProvider(), controllerContext.ModelState),
                    new NullTempDataDictionary(),
                    streamWriter,
                    mvcOptions.Value.HtmlHelperOptions);

                // The model is assigned after the ViewData is created, so that @Model in the view
                // is the deny model, for example the List<T> built by
                // RazorUnresolvedAdviceDenyHandler.
                viewContext.ViewData.Model = model;
                await viewEngineResult.View.RenderAsync(viewContext);
            }
            finally
            {
                try
                {
                    // Flushing runs in a finally block, so buffered output is written even when
                    // RenderAsync throws.
                    await streamWriter.FlushAsync();
                }
                finally
                {
                    // The nested finally closes the body even if the flush fails, which ends the
                    // response.
                    context.Response.Body.Close();
                }
            }
        }
    }
}
