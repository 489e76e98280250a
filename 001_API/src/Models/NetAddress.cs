using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace API.Models;


public class NetAddress
{

  public string Ip()
  {
    return this.Address.Split(":")[0];
  }

  public int Port()
  {
    return int.Parse(this.Address.Split(":")[1]);
  }

  [Required]
  [JsonPropertyName("address")]
  public string Address { get; set; } = string.Empty;
}
