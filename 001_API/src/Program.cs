/*
 * Builds and runs the web host. It serves HTTP on all interfaces at port 5231, registers
 * controllers, Swagger and an any-origin CORS policy, and calls ConfigureExceptionHandler on the
 * built app. The Swagger UI is enabled only in Development, and Run blocks until shutdown.
 */
using static FKAttendDLL;
using API.Models;
using API.Utils;
using API.Services;
using API.Exceptions;
using API.Extensions;
using Microsoft.AspNetCore.Mvc;

using System.Net.Sockets;

internal class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        builder.Services.AddCors(options =>
        {
            options.AddPolicy("_cors", policy =>
            {
                policy.WithOrigins("*").AllowAnyHeader().AllowAnyMethod();
            });
        });

        builder.WebHost.UseUrls("http://0.0.0.0:5231");

        builder.Services.AddControllers();
        builder.Services.AddEndpointsApiExplorer();
        builder.Services.AddSwaggerGen();

        var app = builder.Build();
        app.ConfigureExceptionHandler();

        if (app.Environment.IsDevelopment())
        {
            app.UseSwagger();
            app.UseSwaggerUI();
        }

        // CORS is placed before authorization and endpoint mapping so that its headers apply to
        // every controller response.
        app.UseCors("_cors");
        app.UseAuthorization();
        app.MapControllers();
        app.Run();
    }
}
