/*
 * Holds an optional serial number and product code, each a nullable string.
 */
namespace TALRANIA.Models;

public class Hikvision
{
    public string? serial_number { get; set; }
    public string? product_code { get; set; }
}
