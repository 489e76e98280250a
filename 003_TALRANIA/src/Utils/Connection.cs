/*
 * Opens and closes native network connections through FKAttendDLL, returning the index used to
 * close them.
 */
using TALRANIA.Models;

namespace TALRANIA.Utils;

public class Connection
{
    public int Net(NetAddress addr)
    {
        // int.Parse throws FormatException on a non-numeric password before any connection
        // attempt.
        return FKAttendDLL.FK_ConnectNet(1, addr.Ip(), addr.Port(), 5000, 0, int.Parse(addr.Password), 1261);
    }

    public void CloseNet(int idx)
    {
        FKAttendDLL.FK_DisConnect(idx);
    }
}
