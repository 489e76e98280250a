using API.Models;
using System.Net.Sockets;
using System.Data;
using System.Runtime.InteropServices;
using static FKAttendDLL;


namespace API.Utils;

public class GeneralUtils
{
    public static string MapPrivilegeName(int privilege)
    {
        return privilege switch
        {
            (int)UserPrivilegeType.USER_DEFAULT => "Pengguna",
            (int)UserPrivilegeType.USER_MANAGER => "Manager",
            (int)UserPrivilegeType.USER_OPX => "Operator",
            (int)UserPrivilegeType.USER_SUPERVISOR => "Supervisor",
            _ => throw new NotImplementedException()
        };
    }

    public static string GetIOmodeToString(int anInOutMode)
    {
        int ioMode = 0;
        int doorMode = 0;
        int inOutMode = 0;
        GetIoModeAndDoorMode(anInOutMode, ref ioMode, ref doorMode, ref inOutMode);

        var parts = new List<string>();

        if (ioMode != 0)
        {
            parts.Add(ioMode.ToString());
        }

        if (doorMode != 0)
        {
            parts.Add(doorMode switch
            {
                1 => "Close Door",
                2 => "Hand Open",
                3 => "Prog Open",
                4 => "Prog Close",
                5 => "Illegal Open",
                6 => "Illegal Close",
                7 => "Cover Open",
                8 => "Cover Close",
                9 => "Open door",
                10 => "Open Door as Threat",
                13 => "Fire Open",
                _ => ""
            });
        }

        if (inOutMode != 0)
        {
            parts.Add(inOutMode == 1 ? "In" : "Out");
        }

        if (parts.Count == 0)
        {
            return "--";
        }

        return string.Join("&", parts.Select(part => "( " + part + " )"));
    }
}
