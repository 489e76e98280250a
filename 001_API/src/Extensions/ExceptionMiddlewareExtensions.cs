/*
 * Installs a global exception handler that answers every unhandled exception with status 500 and a
 * JSON content type. The body is ErrorDetails rendered by its ToString with a fixed generic
 * message, so no exception detail reaches the client. When no exception feature is present, the
 * body stays empty.
 */
using Microsoft.AspNetCore.Diagnostics;
using API.Models;

namespace API.Extensions;

public static class ExceptionMiddlewareExtensions
{
    public static void ConfigureExceptionHandler(this IApplicationBuilder app)
    {
        app.UseExceptionHandler(appError =>
        {
            appError.Run(async context =>
            {
                context.Response.StatusCode = 500;
                context.Response.ContentType = "application/json";

                var contextFeature = context.Features.Get<IExceptionHandlerFeature>();
                if (contextFeature != null)
                {
                    await context.Response.WriteAsync(new ErrorDetails()
                    {
                        StatusCode = context.Response.StatusCode,
                        Message = "Internal Server Error."
                    }.ToString());
                }
            });
        });
    }
}
