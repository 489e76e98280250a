/*
 * Count and Token parsed by Token.Dahua from a device reply; keys absent from the reply leave them
 * null.
 */
namespace API.Models;

public class TokenResponse
{
    public int? Count {get;set;}
    public int? Token {get;set;}
}
