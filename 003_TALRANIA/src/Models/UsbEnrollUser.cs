/*
 * Flat enrolled-user record: enroll number and name, integer backup number, privilege and enable
 * flag, plus optional Fp, Pwd, Card, Face and PalmVein strings.
 */
namespace TALRANIA.Models;

public class UsbEnrollUser
{
    public string EnrollNumber { get; set; } = string.Empty;
    public string EnrollName { get; set; } = string.Empty;
    public int BackupNumber { get; set; }
    public int Privilege { get; set; }
    public int EnableFlag { get; set; }
    public string? Fp { get; set; }
    public string? Pwd { get; set; }
    public string? Card { get; set; }
    public string? Face { get; set; }
    public string? PalmVein { get; set; }
}
