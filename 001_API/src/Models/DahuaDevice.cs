/*
 * Device address, credentials and an Action string; Token.Dahua puts Action into its request
 * query.
 */
using System.Text.Json.Serialization;

namespace API.Models;

public class DahuaDevice{
    public string? Ip {get;set;}
    public int? Port {get;set;}
    public string? Username {get;set;}
    public string? Password {get;set;}
    public string? Action {get;set;}
}
