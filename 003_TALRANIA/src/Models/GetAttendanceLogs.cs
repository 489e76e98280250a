/*
 * Request and response shapes for attendance logs. The request binds start_time and end_time from
 * the query string or from JSON. Each response row carries a pin, verify text, in/out text and its
 * raw number, a timestamp and a work code.
 */
using System;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc;

namespace TALRANIA.Models;

public class GetAttendanceLogsRequest
{
    [JsonPropertyName("start_time"), FromQuery(Name = "start_time")]
    public DateTime StartTime { get; set; }
    [JsonPropertyName("end_time"), FromQuery(Name = "end_time")]
    public DateTime EndTime { get; set; }
}

public class GetAttendanceLogsResponse
{
    [JsonPropertyName("pin")]
    public string? Pin { get; set; }
    [JsonPropertyName("verify")]
    public string? Verify { get; set; }
    [JsonPropertyName("in_out")]
    public string? InOut { get; set; }
    [JsonPropertyName("in_out_raw")]
    public int? InOutRaw { get; set; }
    [JsonPropertyName("datetime")]
    public DateTime Datetime { get; set; }
    [JsonPropertyName("work_code")]
    public string? WorkCode { get; set; }
}
