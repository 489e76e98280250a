/*
 * A Swagger operation filter that adds four required header parameters to every documented
 * operation: the X-Dorrilix IP, port, machine number and password. These are the headers the
 * connection middleware reads. Each has a preset string default, so the Swagger UI form is
 * pre-filled. Apply runs once per operation during document generation.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace TALRANIA.Utils;

public class CustomHeaderSwaggerAttribute : IOperationFilter
{

    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // Operations with no parameters have a null list, so it is created before adding the
        // headers.
        if (operation.Parameters == null)
            operation.Parameters = new List<OpenApiParameter>();

        operation.Parameters.Add(new OpenApiParameter
        {
            Name = "X-Dorrilix-IP",
            In = ParameterLocation.Header,
            Required = true,
            Schema = new OpenApiSchema
            {
                Type = "string",
                Default = new Microsoft.OpenApi.Any.OpenApiString("192.168.15.112")
            }
        });

        operation.Parameters.Add(new OpenApiParameter
        {
            Name = "X-Dorrilix-Port",
            In = ParameterLocation.Header,
            Required = true,
            Schema = new OpenApiSchema
            {
                Type = "string",
                Default = new Microsoft.OpenApi.Any.OpenApiString("5005")
            }
        });

        operation.Parameters.Add(new OpenApiParameter
        {
            Name = "X-Dorrilix-Machine-Number",
            In = ParameterLocation.Header,
            Required = true,
            Schema = new OpenApiSchema
            {
                Type = "string",
                Default = new Microsoft.OpenApi.Any.OpenApiString("0")
            }
        });

        operation.Parameters.Add(new OpenApiParameter
        {
            Name = "X-Dorrilix-Password",
            In = ParameterLocation.Header,
            Required = true,
            Schema = new OpenApiSchema
            {
                Type = "string",
                Default = new Microsoft.OpenApi.Any.OpenApiString("1")
            }
        });
    }

}
