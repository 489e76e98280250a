/*
 * Error answer body. ToString serializes it with default options, so the names stay PascalCase.
 */
using System.Text.Json;

namespace API.Models;

public class ErrorDetails
{
    public int StatusCode { get; set; }
    public string? Message { get; set; }

    public override string ToString() => JsonSerializer.Serialize(this);
}
