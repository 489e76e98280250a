/*
 * Opens an FK network link to a NetAddress and returns its result; CloseNet disconnects by index.
 */
namespace API.Utils;

using API.Models;
using static FKAttendDLL;

public class Connection
{
  public int Net(NetAddress addr)
  {
    return FK_ConnectNet(1, addr.Ip(), addr.Port(), 5000, 0, 0, 1261);
  }

  public void CloseNet(int idx)
  {
    FK_DisConnect(idx);
  }
}
