/*
 * Holds an optional serial number and product code, both as strings.
 */
namespace TALRANIA.Models;

public class Dahua
{
    public string? serial_number { get; set; }
    public string? product_code { get; set; }
}
