/*
 * Request body for connecting to a device; port stays 5005 and password stays "0" when the body
 * omits them.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace TALRANIA.Models;

public class ConnectRequest
{
    [Required]
    [JsonPropertyName("ip")]
    public string Ip { get; set; } = string.Empty;

    [Required]
    [JsonPropertyName("port")]
    public int Port { get; set; } = 5005;

    [JsonPropertyName("password")]
    public string Password { get; set; } = "0";
}
