/*
 * Holds optional IP, port, username and password for reaching a device.
 */
namespace TALRANIA.Models;

public class HikvisionDevice
{
    public string? Ip {  get; set; }
    public int? Port { get; set; }
    public string? Username {  get; set; }
    public string? Password { get; set; }
}
