/*
 * The answer to a user search: a status string and the UserInfo records found.
 */
using System.Text.Json.Serialization;

namespace API.Models;

public class UserInfoSearch
{
    [JsonPropertyName("responseStatusStrg")]
    public string? ResponseStatusStrg { get; set; }
    public List<UserInfo>? UserInfo { get; set; }
}
