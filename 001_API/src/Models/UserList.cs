/*
 * Defines the user, log and request models shared by the controllers. UserList pairs a device
 * address, serialized as net_address, with its users. The get-all action fills it with
 * UserWithBackups entries, and attendance-logs returns UserLogs entries.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace API.Models;

public class UserList
{
    [JsonPropertyName("net_address")]
    public NetAddress NetAddress { get; set; } = new NetAddress();
    public List<UserWithBackups>? Users { get; set; }
}

public class User
{
    public string Id { get; set; } = string.Empty;
    public string? Name { get; set; }
    public int? PrivilageId { get; set; }
    public string? PrivilageName { get; set; }
    public int BackupNumber { get; set; }
}

public class UserWithBackups
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public int? PrivilageId { get; set; }
    public string? PrivilageName { get; set; }
    public int[]? BackupNumbers { get; set; }
}

public class UserLogs
{
    /// <summary>
    /// Null when the device's user ID is not numeric.
    /// </summary>
    public int? Id { get; set; }
    public string? Verify { get; set; }
    public string? InOut { get; set; }
    public DateTime Datetime { get; set; }
}

public class UpdateUserPrivilege
{
    public int? Number { get; set; }
}

public class GetAllUserRequest
{
    [JsonPropertyName("net_address")]
    public NetAddress NetAddress { get; set; } = new NetAddress();

}

public class GetAllUserMultipleMachineRequest
{
    /// <summary>
    /// Defaults to an empty list, so a body without items gives no entries rather than null.
    /// </summary>
    [JsonPropertyName("items")]
    public List<GetAllUserRequest> Items { get; set; } = new List<GetAllUserRequest>();
}
