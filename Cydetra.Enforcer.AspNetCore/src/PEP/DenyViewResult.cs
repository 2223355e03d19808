using System;

namespace Cydetra.Enforcer.AspNetCore.PEP
{
    /// <summary>
    /// Produced by <see cref="RazorUnresolvedAdviceDenyHandler{T}"/> instances to indicate which view and model will be used to
    /// render the deny result.
    /// </summary>
    public class DenyViewResult
    {
        /// <summary>
        /// Create a new instance of <see cref="DenyViewResult"/>
        /// </summary>
        /// <param name="viewPath">The path of the view to use - see ASP.NET MVC documentation for the view locations</param>
        /// <param name="model">The model instance to provide to the view</param>
        public DenyViewResult(string viewPath, object model)
        {
            // Null gets ArgumentNullException; empty or whitespace gets ArgumentException below.
            // Model may be null.
            ViewPath = viewPath ?? throw new ArgumentNullException(nameof(viewPath));
            Model = model;

            if(string.IsNullOrWhiteSpace(ViewPath))
            {
                throw new ArgumentException("ViewPath property must provide a value");
            }
        }

        /// <summary>
        /// The path of the Razor view to use for the deny result
        /// </summary>
        public string ViewPath { get; }

        /// <summary>
        /// The viewmodel used to render the provided View
        /// </summary>
        public object Model { get; }
    }
}
