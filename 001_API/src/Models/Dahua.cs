/*
 * Plain holder for a device's serial number and product code, both nullable.
 */
namespace API.Models;

public class Dahua
{
    public string? serial_number { get; set; }
    public string? product_code { get; set; }
}
