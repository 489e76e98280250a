/*
 * Records and one settable class describe users, their templates and a clock setting for a device
 * reached by IP, port and password; nullable analysis is off, so strings carry no null
 * annotations.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace lanneza
{
    public record RealandUserDto(string Pin, string Name, int Privilege, string CardNo);

    public record RealandUsersResponse(bool Success, string Message, List<RealandUserDto> Users);

    public record RealandUserTemplateRequest(
        string Ip,
        int Port,
        string Password,
        string Pin
    );

    public record RealandTemplateDto(
        string Type,
        int Index,
        bool Enabled,
        string TemplateBase64
    );

    public record RealandUserTemplateResponse(
        bool Success,
        string Message,
        string Pin,
        List<RealandTemplateDto> Templates
    );

    /// <summary>
    /// Name comes after Templates, so positional construction must pass it last.
    /// </summary>
    public record RealandSetUserTemplateRequest(
         string Ip,
    int Port,
    string Password,
    string Pin,
    List<RealandTemplateDto> Templates,
    string Name
);

  
    /// <summary>
    /// Unset, Port stays 0, Ip and Password stay null, and DateTime is DateTime.MinValue.
    /// </summary>
    public class RealandSetTimeRequest
    {
        public int Port { get; set; } = 0;
        public string Ip { get; set; } = null;
        public string Password { get; set; } = null;
        public DateTime DateTime { get; set; }
    }
}
