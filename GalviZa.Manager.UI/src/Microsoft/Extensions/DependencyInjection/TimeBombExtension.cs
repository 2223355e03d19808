/*
 * Adds middleware that, once UTC time reaches a fixed cutoff, rejects POST, PUT and DELETE
 * requests with status 403 and a short text body. Other methods pass through unchanged.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Microsoft.Extensions.DependencyInjection{


   public static class TimeBombExtension{ 
        public static IApplicationBuilder UseTimeBomb(this IApplicationBuilder app){  
                app.UseWhen( x=>(x.Request.Method == System.Net.Http.HttpMethod.Post.Method
                || x.Request.Method == System.Net.Http.HttpMethod.Put.Method
                || x.Request.Method == System.Net.Http.HttpMethod.Delete.Method) 
                && (new System.DateTime(2017,6,1)) <= System.DateTime.UtcNow, beta =>
                beta.Run(async context =>{
                context.Response.StatusCode=403;
                await context.Response.WriteAsync("Beta Program Expired");
                }));
            return app;
        }
     }
}
