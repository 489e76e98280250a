/*
 * JSON request naming a device by "ip" and "port"; port stays 5005 when the body omits it.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace API.Models;

public class ConnectRequest
{
  [Required]
  [JsonPropertyName("ip")]
  public string ip { get; set; } = string.Empty;

  [Required]
  [JsonPropertyName("port")]
  public int port { get; set; } = 5005;
}
