/*
 * Response body carrying the adaptor index, serialized as adaptor_index and defaulting to 0.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace TALRANIA.Models;

public class ConnectResponse
{
    [Required]
    [JsonPropertyName("adaptor_index")]
    public int AdaptorIndex { get; set; } = 0;
}
