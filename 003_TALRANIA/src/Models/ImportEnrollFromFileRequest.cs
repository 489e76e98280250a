/*
 * Holds a file path and a FKFirmware string, both defaulting to empty.
 */
namespace TALRANIA.Models;

public class ImportEnrollFromFileRequest
{
    public string FilePath { get; set; } = string.Empty;
    public string FKFirmware { get; set; } = string.Empty;
}
