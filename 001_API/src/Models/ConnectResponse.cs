/*
 * JSON response carrying one adaptor index under "adaptor_index", 0 unless set.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace API.Models;

public class ConnectResponse
{
  [Required]
  [JsonPropertyName("adaptor_index")]
  public int AdaptorIndex { get; set; } = 0;
}
