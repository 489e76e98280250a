/*
 * Installs a catch-all error handler on the application pipeline. It answers any unhandled
 * exception with status 500, a JSON content type and an ErrorDetails body holding that status and
 * a fixed message, so the exception's own details never reach the client.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Diagnostics;
using System.Text.Json;
using TALRANIA.Exceptions;
using TALRANIA.Models;
using Microsoft.Extensions.Configuration;

namespace TALRANIA.Extensions;

public static class ExceptionMiddlewareExtensions
{
    public static void ConfigureExceptionHandler(this IApplicationBuilder app) {
        app.UseExceptionHandler(appError => {
            appError.Run(async context => {
                context.Response.StatusCode = 500;
                context.Response.ContentType = "application/json";
                var contextFeature = context.Features.Get<IExceptionHandlerFeature>();
                // Without the exception feature the response still carries status 500, but no body
                // is written.
                if (contextFeature != null)
                {
                    await context.Response.WriteAsync(new ErrorDetails
                    {
                        StatusCode = context.Response.StatusCode,
                        Message = "Internal Server Error."
                    }.ToString());
                }
            });
        });
    }
}
