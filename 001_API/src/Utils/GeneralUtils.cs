/*
 * Turns FK device codes into display text. Privilege codes become role labels. A combined in/out
 * value is split into I/O, door and direction parts, and each nonzero part is rendered and joined
 * into one string.
 */
using API.Models;
using System.Net.Sockets;
using System.Data;
using System.Runtime.InteropServices;
using static FKAttendDLL;


namespace API.Utils;

public class GeneralUtils
{
    /// <summary>
    /// Four enum values map to labels; any other code throws, so GetUserByPin fails on unmapped
    /// privileges.
    /// </summary>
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
        // The three parts are filled by ref from the combined value; a part left at zero is
        // omitted.
        GetIoModeAndDoorMode(anInOutMode, ref ioMode, ref doorMode, ref inOutMode);

        var parts = new List<string>();

        if (ioMode != 0)
        {
            parts.Add(ioMode.ToString());
        }

        if (doorMode != 0)
        {
            // An unmapped door code still adds an entry, which renders as "(  )" with an empty
            // string inside.
            parts.Add(doorMode switch
            {
                (int)FK_DOORMODE.FK_CLOSEDOOR => "Close Door",
                (int)FK_DOORMODE.FK_HANDOPEN => "Hand Open",
                (int)FK_DOORMODE.FK_PROGOPEN => "Prog Open",
                (int)FK_DOORMODE.FK_PROGCLOSE => "Prog Close",
                (int)FK_DOORMODE.FK_IALLEGALOPEN => "Illegal Open",
                (int)FK_DOORMODE.FK_ALLEGALCLOSE => "Illegal Close",
                (int)FK_DOORMODE.FK_COVEROPEN => "Cover Open",
                (int)FK_DOORMODE.FK_COVERCLOSE => "Cover Close",
                (int)FK_DOORMODE.FK_OPENDOOR => "Open door",
                (int)FK_DOORMODE.FK_OPENDOOR_FORCE => "Open Door as Threat",
                (int)FK_DOORMODE.FK_FIREOPEN => "Fire Open",
                _ => ""
            });
        }

        if (inOutMode != 0)
        {
            // Only 1 means "In"; any other nonzero value is shown as "Out".
            parts.Add(inOutMode == 1 ? "In" : "Out");
        }

        if (parts.Count == 0)
        {
            return "--";
        }

        // Each part is wrapped and joined with "&": ioMode 3, no door mode and inOutMode 1 gives
        // "( 3 )&( In )".
        return string.Join("&", parts.Select(part => "( " + part + " )"));
    }
}
