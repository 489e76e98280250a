/*
 * Connection details for a device: IP, optional port, username and password, all nullable.
 */
using System.Text.Json.Serialization;

namespace API.Models;

public class HikvisionDevice{
    public string? Ip {get;set;}
    public int? Port {get;set;}
    public string? Username {get;set;}
    public string? Password {get;set;}
}
