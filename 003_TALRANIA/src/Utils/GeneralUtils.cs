namespace TALRANIA.Utils;

public class GeneralUtils
{

    public static string MapPrivilegeName(int privilege)
    {
        return privilege switch
        {
            0 => "Pengguna",
            1 => "Manager",
            2 => "Operator",
            4 => "Supervisor",
            _ => privilege.ToString(),
        };
    }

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

    public static string GetIOmodeToString(int anInOutMode)
    {
        string strMode = "";
        int InOut = 0;
        int Mode = 0;
        int Reserved = 0;

        global::FKAttendDLL.GetIoModeAndDoorMode(anInOutMode, ref InOut, ref Mode, ref Reserved);
        if (InOut != 0)
            strMode = "( " + InOut.ToString() + " )";

        string s = "";
        if (Mode != 0)
        {
            switch (Mode)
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
        if (Reserved != 0)
        {
            if (Reserved == 1)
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

        if (strMode == "")
            strMode = "--";
        return strMode;
    }
}
