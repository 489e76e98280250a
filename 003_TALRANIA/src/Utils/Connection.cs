using TALRANIA.Models;
using NG = TALRANIA.Models.NetAddress;

namespace TALRANIA.Utils;

public class Connection
{
    public int Net(NetAddress addr)
    {
        int res = global::FKAttendDLL.FK_ConnectNet(1, addr.Ip(), addr.Port(), 5000, 0, int.Parse(addr.Password), 1261);

        return res;
    }

    public void CloseNet(int idx)
    {
        int res = global::FKAttendDLL.FK_DisConnect(idx);
    }
}
