/*
 * Describes a device by serial, backup and product numbers, with optional IP and port.
 */
namespace API.Models;

public class Device
{
    public string? serial_number { get; set; }
    public string? backup_number { get; set; }
    public string? product_code { get; set; }
    public string? ip { get; set; }
    public int? port { get; set; }
}
