/*
 * Looks up one user on an FK device by PIN. It starts a full user enumeration on the adaptor and
 * reads entries until the end code. It keeps those whose ID equals the PIN and folds them into one
 * record listing every backup number. IsUserExists reuses this lookup and turns only the not-found
 * case into false.
 */
using System.Net.Sockets;
using static FKAttendDLL;

using API.Models;
using API.Utils;
using API.Exceptions;

namespace API.Services;

public class UserService
{
  public static UserWithBackups GetUserByPin(int adaptorIdx, string pin)
  {
    UserWithBackups result = new UserWithBackups();

    int res = FK_ReadAllUserID(adaptorIdx);
    if (res != RUN_SUCCESS)
    {
      throw new Exception("failed to read all user");
    }

    //Get All User
    int backupNumber = 0, privilege = 0;
    string userName;
    string userId;
    int enableFlag = 0;
    List<User> resUser = new List<User>();
    bool userFound = false;


    while (true)
    {
      // Both buffers are recreated at fixed lengths on every pass before the native calls fill
      // them by ref.
      userName = new String(' ', 256);
      userId = new String(' ', 32);
      res = FK_GetAllUserID_StringID(adaptorIdx, ref userId, ref backupNumber, ref privilege, ref enableFlag);
      if (res != RUN_SUCCESS)
      {
        if (res == RUN_END)
        {
          break;
        }
        else
        {
          throw new Exception($"Failed to get next user. (code: {res})");
        }
      }
      // Exact string match; every matching entry is kept, each with its own backup number.
      if (userId != pin)
      {
        continue;
      }
      res = FK_GetUserName_StringID(adaptorIdx, userId, ref userName);

      // A privilege outside the four mapped values throws NotImplementedException, which escapes
      // this method.
      var privilegeName = GeneralUtils.MapPrivilegeName(privilege);

      resUser.Add(new User
      {
        Id = userId,
        Name = userName,
        PrivilageId = privilege,
        PrivilageName = privilegeName,
        BackupNumber = backupNumber
      });

      userFound = true;
    }

    if (!userFound)
    {
      throw new NotFoundException();
    }

    //Map User with backups
    Dictionary<string, bool> userWithBackupDic = new Dictionary<string, bool>();
    // Every entry in resUser has the PIN as its ID, so only the first pass does work. For example,
    // PIN "7" with backups 0 and 2 yields BackupNumbers [0, 2], with the name and privilege taken
    // from the first entry.
    foreach (User user in resUser)
    {
      bool exists = userWithBackupDic.TryGetValue(user.Id, out bool _exists);

      if (exists)
      {
        continue;
      }

      List<int> _backupNumbers = new List<int>();
      foreach (User u in resUser)
      {
        if (u.Id == user.Id)
        {
          _backupNumbers.Add(u.BackupNumber);
        }
      }

      UserWithBackups usr = new UserWithBackups
      {
        Id = user.Id,
        Name = user.Name,
        PrivilageId = user.PrivilageId,
        PrivilageName = user.PrivilageName,
        BackupNumbers = _backupNumbers.ToArray()
      };

      result = usr;

      userWithBackupDic.Add(user.Id, true);
    }

    return result;
  }

  /// <summary>
  /// Each call runs a full enumeration. NotFoundException becomes false, while native failure codes
  /// and unmapped privileges still propagate.
  /// </summary>
  public static bool IsUserExists(int adaptorIdx, string pin)
  {
    try
    {
      GetUserByPin(adaptorIdx, pin);
      return true;
    }
    catch (NotFoundException)
    {
      return false;
    }
    catch
    {
      throw;
    }
  }


}
