/*
 * User shapes for device data. User is one device row, one per id and backup number pair.
 * UserWithBackups folds every row for an id into one entry with a BackupNumbers array, and
 * UserList wraps those entries under the JSON name "users". UserLogs and UpdateUserPrivilege carry
 * a log entry and an optional privilege number.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TALRANIA.Models;

public class UserList
{
    [JsonPropertyName("users")]
    public List<UserWithBackups>? Users { get; set; }
}

public class User
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public int? PrivilegeId { get; set; }
    public string? PrivilegeName { get; set; }
    public int BackupNumber { get; set; }
    public byte[]? BackupData { get; set; }
}

public class UserWithBackups
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public int? PrivilegeId { get; set; }
    public string? PrivilegeName { get; set; }
    public int[]? BackupNumbers { get; set; }
    public byte[]? BackupData { get; set; }
}

public class UserLogs
{
    public int? Id { get; set; }
    public string? Verify {  get; set; }
    public string? InOut { get; set; }
    public DateTime Datetime { get; set; }
}

public class UpdateUserPrivilege
{
    public int? Number { get; set; }
}
