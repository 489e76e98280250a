/*
 * Device login credentials; only Username is marked required, and it is serialized under the JSON
 * name "login".
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace TALRANIA.Models;

public class LoginDevice
{
    [Required]
    [JsonPropertyName("login")]
    public string? Username { get; set; }

    public string? Password { get; set; }

    public string? Ip { get; set; }

    public int? Port { get; set; }
}
