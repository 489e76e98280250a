/*
 * Condition for an access-event search, bound under the JSON names its attributes give: a search
 * ID, a paging window, major and minor event codes, and a time range whose ends keep their UTC
 * offset.
 */
using System.Text.Json.Serialization;

namespace API.Models;

public class AcsEventCond
{
    [JsonPropertyName("searchID")]
    public string? SearchID { get; set; }
    [JsonPropertyName("searchResultPosition")]
    public int? SearchResultPosition { get; set; }
    [JsonPropertyName("maxResults")]
    public int? MaxResults { get; set; }
    [JsonPropertyName("major")]
    public int? Major { get; set; }
    [JsonPropertyName("minor")]
    public int? Minor { get; set; }
    [JsonPropertyName("startTime")]
    public DateTimeOffset? StartTime { get; set; }
    [JsonPropertyName("endTime")]
    public DateTimeOffset? EndTime { get; set; }
}
