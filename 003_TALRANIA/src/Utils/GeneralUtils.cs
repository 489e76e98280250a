/*
 * Turns numeric codes from the device into display strings for responses. Privilege and
 * verify-mode codes map through fixed tables. A code not in the table falls back to its decimal
 * text. GetIOmodeToString first splits one packed value into I/O, door and in/out parts through
 * FKAttendDLL.GetIoModeAndDoorMode. It then joins each non-zero part as a bracketed segment
 * separated by "&".
 */
namespace TALRANIA.Utils;

public class GeneralUtils
{

    /// <summary>
    /// A value outside the four enum members is returned as its number, for example 9 gives "9".
    /// </summary>
    public static string MapPrivilegeName(int privilege)
    {
        return privilege switch
        {
            (int)UserPrivilegeType.USER_DEFAULT => "Pengguna",
            (int)UserPrivilegeType.USER_MANAGER => "Manager",
            (int)UserPrivilegeType.USER_OPX => "Operator",
            (int)UserPrivilegeType.USER_SUPERVISOR => "Supervisor",
            _ => privilege.ToString(),
        };
    }

    /// <summary>
    /// Only 1, 2, 3 and 20 have names; 20 gives "FACE", while 5 gives "5".
    /// </summary>
    public static string GetStringVerifyModeCustom(int verifyMode)
    {
        switch (verifyMode)
        {
            case 1:
                return "FP";
            case 2:
                return "PASS";
            case 3:
                return "CARD";
            case 20:
                return "FACE";
            default:
                return verifyMode.ToString();
        }
    }

    /// <summary>
    /// With I/O 3, door 0 and in/out 1, the result is "( 3 )&amp;( In )"; with all three parts
    /// zero, it is "--".
    /// </summary>
    public static string GetIOmodeToString(int anInOutMode)
    {
        string strMode = "";
        int ioMode = 0;
        int doorMode = 0;
        int inOutMode = 0;

        // The three out variables start at 0, and each is filled from the single packed argument.
        FKAttendDLL.GetIoModeAndDoorMode(anInOutMode, ref ioMode, ref doorMode, ref inOutMode);
        if (ioMode != 0)
            strMode = "( " + ioMode.ToString() + " )";

        string s = "";
        if (doorMode != 0)
        {
            // A door value missing from these cases leaves s empty, so the segment appears as "(
            // )".
            switch (doorMode)
            {
                case (int)FK_DOORMODE.FK_CLOSEDOOR:
                    s += "Close Door";
                    break;
                case (int)FK_DOORMODE.FK_HANDOPEN:
                    s += "Hand Open";
                    break;
                case (int)FK_DOORMODE.FK_PROGOPEN:
                    s += "Prog Open";
                    break;
                case (int)FK_DOORMODE.FK_PROGCLOSE:
                    s += "Prog Close";
                    break;
                case (int)FK_DOORMODE.FK_IALLEGALOPEN:
                    s += "Illegal Open";
                    break;
                case (int)FK_DOORMODE.FK_ALLEGALCLOSE:
                    s += "Illegal Close";
                    break;
                case (int)FK_DOORMODE.FK_COVEROPEN:
                    s += "Cover Open";
                    break;
                case (int)FK_DOORMODE.FK_COVERCLOSE:
                    s += "Cover Close";
                    break;
                case (int)FK_DOORMODE.FK_OPENDOOR:
                    s += "Open door";
                    break;
                case (int)FK_DOORMODE.FK_OPENDOOR_FORCE:
                    s += "Open Door as Threat";
                    break;
                case (int)FK_DOORMODE.FK_FIREOPEN:
                    s += "Fire Open";
                    break;
            }
            // The "&" separator is added only when an I/O segment already exists.
            if (strMode != "")
            {
                strMode = strMode + "&( " + s + " )";
            }
            else
            {
                strMode = strMode + "( " + s + " )";
            }
        }

        string InOutStr = "";
        if (inOutMode != 0)
        {
            // Only 1 means "In"; every other non-zero value is shown as "Out".
            if (inOutMode == 1)
                InOutStr = "In";
            else
                InOutStr = "Out";
            if (strMode != "")
            {
                strMode = strMode + "&( " + InOutStr + " )";
            }
            else
            {
                strMode = strMode + "( " + InOutStr + " )";
            }
        }

        // "--" stands for a code in which no part was set.
        if (strMode == "")
            strMode = "--";
        return strMode;
    }
}
