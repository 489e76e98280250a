/*
 * Pairs a DahuaDevice connection entry with an integer record number, Recno.
 */
using System.Text.Json.Serialization;
namespace API.Models;

public class DahuaDeleteUser{
    public DahuaDevice Devices {get;set;}
    public int Recno {get;set;}
}
