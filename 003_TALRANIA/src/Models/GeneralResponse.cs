/*
 * Uniform response envelope with a success flag, a message and a data payload. Ok sets Success to
 * true and leaves Message empty. Fail keeps Success at its default of false and carries the given
 * message; data is optional in both.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace TALRANIA.Models;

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
    public object Data { get; set; } = null;

    public static GeneralResponse Ok(object data = null) => new GeneralResponse { Success = true, Data = data };
    public static GeneralResponse Fail(object data = null, string msg = "") => new GeneralResponse { Message = msg, Data = data };
}
