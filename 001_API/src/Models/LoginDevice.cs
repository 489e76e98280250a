/*
 * Device login details; only Username is marked required, and it maps to the JSON key "login".
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace API.Models;

public class LoginDevice{
    [Required]
    [JsonPropertyName("login")]
    public string Username {get;set;}

    public string Password {get;set;}
    
    public string Ip {get;set;}

    public int? Port {get;set;}
}
