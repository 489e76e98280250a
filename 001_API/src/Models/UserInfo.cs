/*
 * A user record under a terminal's camelCase JSON names, with its validity period. Every field is
 * nullable, so a partial record, such as an update, leaves the rest unset.
 */
using System.Text.Json.Serialization;

namespace API.Models;

public class UserInfo
{
    [JsonPropertyName("employeeNo")]
    public string? EmployeeNo { get; set; }
    [JsonPropertyName("name")]
    public string? Name { get; set; }
    [JsonPropertyName("userType")]
    public string? UserType { get; set; }
    [JsonPropertyName("localUIRight")]
    public bool? LocalUIRight { get; set; }
    /// <summary>
    /// This property has no JsonPropertyName, so its JSON name follows the serializer's naming
    /// policy.
    /// </summary>
    public Valid? Valid { get; set; }
}

/// <summary>
/// A user's validity window. Its begin and end are DateTime, without the UTC offset that
/// AcsEventCond's times carry.
/// </summary>
public class Valid
{
    [JsonPropertyName("enable")]
    public bool? Enable { get; set; }
    [JsonPropertyName("beginTime")]
    public DateTime? BeginTime { get; set; }
    [JsonPropertyName("endTime")]
    public DateTime? EndTime { get; set; }
    [JsonPropertyName("timeType")]
    public string? TimeType { get; set; }
}
