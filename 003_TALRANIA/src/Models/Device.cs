/*
 * Holds optional serial number, backup number, product code, manager count, IP and port for a
 * device.
 */
namespace TALRANIA.Models;

public class Device
{
    public string? serial_number { get; set; }
    public string? backup_number { get; set; }
    public string? product_code { get; set; }
    public int? numbers_of_manager { get; set; }
    public string? ip { get; set; }
    public int? port { get; set; }
}
