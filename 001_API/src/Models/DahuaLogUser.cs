/*
 * Pairs a DahuaDevice connection entry with an integer StartTime value.
 */
using System.Text.Json.Serialization;
namespace API.Models;

public class DahuaLogUser{
    public DahuaDevice Devices {get;set;}
    public int StartTime {get;set;}
}
