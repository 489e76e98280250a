/*
 * Request bodies for listing, creating and updating users, each mapped to snake_case JSON names.
 * Fingerprint and vein updates take a string array, while password, face and card updates take a
 * single string; string fields default to empty rather than null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc;

namespace TALRANIA.Models;

public class GetAllUserRequest {
    
    [JsonPropertyName("refresh")]
    public bool Refresh { get; set; } = false;
}

public class CreateUserRequest {
    [JsonPropertyName("pin")]
    public string Pin { get; set; } = string.Empty;
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("default_password")]
    public string DefaultPassword { get; set; } = string.Empty;
    
    [JsonPropertyName("default_data")]
    public string DefaultData { get; set; } = string.Empty;

    /// <summary>
    /// When default_data_id is omitted, System.Text.Json keeps this initializer, so the value stays
    /// 10.
    /// </summary>
    [JsonPropertyName("default_data_id")]
    public int DefaultDataId { get; set; } = 10;

    /// <summary>
    /// An absent is_admin leaves this false, so a new user is not an admin unless the body says so.
    /// </summary>
    [JsonPropertyName("is_admin")]
    public bool IsAdmin { get; set; } = false;
}

public class UpdateUserFingerprintRequest {
    [JsonPropertyName("pin")]
    public string Pin { get; set; } = string.Empty;
    /// <summary>
    /// Array.Empty gives a non-null empty array when data is missing from the body.
    /// </summary>
    [JsonPropertyName("data")]
    public string[] Data { get; set; } = Array.Empty<string>();
}

public class UpdateUserVeinRequest {
    [JsonPropertyName("pin")]
    public string Pin { get; set; } = string.Empty;
    [JsonPropertyName("data")]
    public string[] Data { get; set; } = Array.Empty<string>();
}

public class UpdateUserRequest {
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;
    [JsonPropertyName("is_admin")]
    public bool IsAdmin { get; set; } = false;
}

public class UpdateUserPasswordRequest {
    [JsonPropertyName("pin")]
    public string Pin { get; set; } = string.Empty;
    [JsonPropertyName("data")]
    public string Data { get; set; } = string.Empty;
}

public class UpdateUserFaceRequest {
    [JsonPropertyName("pin")]
    public string Pin { get; set; } = string.Empty;
    [JsonPropertyName("data")]
    public string Data { get; set; } = string.Empty;
}

public class UpdateUserCardRequest {
    [JsonPropertyName("pin")]
    public string Pin { get; set; } = string.Empty;
    [JsonPropertyName("data")]
    public string Data { get; set; } = string.Empty;
}
