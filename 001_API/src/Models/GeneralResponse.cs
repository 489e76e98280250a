/*
 * Defines the common JSON envelope with lowercase success, message and data fields. Ok sets
 * Success to true and leaves Message empty; Fail sets the message and data but leaves Success at
 * its default of false.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace API.Models;

public class GeneralResponse
{
    [Required]
    [JsonPropertyName("success")]
    public bool Success { get; set; }
    [Required]
    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;
    [Required]
    [JsonPropertyName("data")]
    public object? Data { get; set; } = null;

    public static GeneralResponse Ok(object? data = null)
    {
        return new GeneralResponse
        {
            Success = true,
            Data = data
        };
    }

    public static GeneralResponse Fail(object? data = null, string msg = "")
    {
        return new GeneralResponse
        {
            Message = msg,
            Data = data
        };
    }
}
//alurnya kalau hanya sukses maka response tanpa nilai message
