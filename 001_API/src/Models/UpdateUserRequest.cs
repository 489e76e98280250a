/*
 * User fields sent to a terminal, with the terminal's address under net_address. NetAddress starts
 * as an empty instance, not null.
 */
using System.Text.Json.Serialization;

namespace API.Models;

public class UpdateUserRequest
{
    [JsonPropertyName("net_address")]
    public NetAddress NetAddress { get; set; } = new NetAddress();
    public string? Username { get; set; }
    public string? Password { get; set; }
    public string? Name { get; set; }
    public string? DefaultPassword { get; set; }
}
