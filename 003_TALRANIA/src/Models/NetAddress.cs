/*
 * Wraps a "host:port" address and a password; Ip and Port split the address on every call, so
 * "dev:4370" gives "dev" and 4370. Port throws if the address has no colon or if the part after
 * the first colon is not a number.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace TALRANIA.Models;

public class NetAddress
{
    [Required]
    [JsonPropertyName("address")]
    public string Address { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;

    public NetAddress(string address = "", string Password="")
    {
        this.Address = address;
        this.Password = Password;
    }

    public string Ip()
    {
        var ipSplit = this.Address.Split(":");
        return ipSplit[0];
    }

    public int Port()
    {
        var portSplit = this.Address.Split(":");
        return Int32.Parse(portSplit[1]);
    }
}
