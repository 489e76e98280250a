/*
 * Lists and looks up users on a device, keeping a per-address list in the memory cache for 30
 * minutes. All either returns the cached list or reads the device. That read walks every user row
 * through the compatibility service, folds rows sharing an id into one entry and stores the
 * result. The other public methods add, replace or remove single entries in that cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Caching.Memory;
using static System.String;
using TALRANIA;
using TALRANIA.Models;
using TALRANIA.Exceptions;

namespace TALRANIA.Services;

public class UserService
{
    private const string AllUsersCacheKeyFormat = "all-users:{0}";
    private readonly IMemoryCache _cache;
    private readonly UserMachineCompatibilityService _compatibilityService;

    public UserService(IMemoryCache cache, UserMachineCompatibilityService compatibilityService)
    {
        _cache = cache;
        _compatibilityService = compatibilityService;
    }

    /// <summary>
    /// The cache is used only when forceRefresh is false and the list is non-empty, so an empty
    /// cached list always leads to a device read. FK_ReadAllUserID has to succeed before the
    /// per-user loop; any other code throws.
    /// </summary>
    public List<UserWithBackups> All(int adaptorIdx, string addr, bool forceRefresh = false)
    {
        if (forceRefresh == false)
        {
            var cachedUsers = GetUserCache(addr);
            if (cachedUsers != null && cachedUsers.Count > 0)
            {
                return cachedUsers;
            }
        }

        var resultReadUserId = FKAttendDLL.FK_ReadAllUserID(adaptorIdx);

        if (resultReadUserId != FKAttendDLL.RUN_SUCCESS)
            throw new Exception("failed to read users");

        // The string-id check is never forced here, so a forced user refresh can still reuse a
        // cached support answer.
        var useStringId = _compatibilityService.IsStringIdSupported(adaptorIdx, addr, forceRefresh: false);
        var users = ReadAllUsersFromDevice(adaptorIdx, useStringId: useStringId);
        var usersWithBackups = MergeUsersById(users);

        RecreateUserCache(addr, usersWithBackups);

        return usersWithBackups;
    }

    public UserWithBackups GetUserByPin(int adaptorIdx, string addr, string pin)
    {
        // This can trigger a full device read when nothing is cached for the address.
        var users = this.All(adaptorIdx, addr, forceRefresh: false);

        // Both sides are trimmed, so a space-padded id from the string-id path still matches "42".
        var user = users.FirstOrDefault(user => user.Id?.Trim() == pin?.Trim());

        if (user == null)
        {
            throw new NotFoundException();
        }

        return user;
    }

    public void DeleteUserCache(string addr)
    {
        _cache.Remove(GetAllUsersCacheKey(addr));
    }

    public List<UserWithBackups>? GetUserCache(string addr)
    {
        return _cache.Get<List<UserWithBackups>>(GetAllUsersCacheKey(addr));
    }

    public void RecreateUserCache(string addr, List<UserWithBackups> users)
    {
        var cacheOption = new MemoryCacheEntryOptions()
            .SetAbsoluteExpiration(TimeSpan.FromMinutes(30));
        _cache.Set(GetAllUsersCacheKey(addr), users, cacheOption);
    }

    /// <summary>
    /// Replaces the first entry whose Id matches exactly, untrimmed. With no match the list is
    /// stored unchanged. With no cached list an empty one is stored, which All treats as a miss.
    /// Either way the 30-minute expiry restarts.
    /// </summary>
    public void ModifyUserCache(string addr, UserWithBackups user)
    {
        var users = GetUserCache(addr) ?? new List<UserWithBackups>();
        for (int i = 0; i < users.Count; i++)
        {
            if (users[i].Id == user.Id)
            {
                users[i] = user;
                break;
            }
        }
        RecreateUserCache(addr, users);
    }

    /// <summary>
    /// List.Remove compares by reference, since UserWithBackups does not override Equals, so only
    /// the very instance held in the cache is removed; the expiry restarts either way.
    /// </summary>
    public void RemoveUserCache(string addr, UserWithBackups user)
    {
        var users = GetUserCache(addr) ?? new List<UserWithBackups>();
        users.Remove(user);
        RecreateUserCache(addr, users);
    }

    public void AddUserCache(string addr, UserWithBackups user)
    {
        // With no cached list there is nothing to add to: the next read loads the whole device.
        var users = GetUserCache(addr);
        if (users == null) return;
        // Any entry with the same trimmed id is dropped first, so adding an existing user replaces
        // it instead of duplicating it.
        users.RemoveAll(existingUser => existingUser.Id?.Trim() == user.Id?.Trim());
        users.Add(user);
        RecreateUserCache(addr, users);
    }

    /// <summary>
    /// Only NotFoundException is caught; other errors, such as a failed device read, propagate to
    /// the caller.
    /// </summary>
    public bool IsUserExists(int adaptorIdx, string addr, string pin)
    {
        try
        {
            var user = this.GetUserByPin(adaptorIdx, addr, pin);
            return user.Id != null;
        }
        catch (NotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Reads rows until the native code returns RUN_END; any other failure throws with its code.
    /// The ref variables are reused across calls, so each row copies their values into a new User
    /// straight away.
    /// </summary>
    private List<User> ReadAllUsersFromDevice(int adaptorIdx, bool useStringId)
    {
        var users = new List<User>();

        int backupNumber = 0, privilege = 0, enableFlag = 0;
        string enrollId = string.Empty;

        for (; ; )
        {
            var resultCode = _compatibilityService.ReadNextUserId(
                adaptorIdx, 
                useStringId, 
                ref enrollId,
                ref backupNumber,
                ref privilege,
                ref enableFlag);
            
            if (resultCode != FKAttendDLL.RUN_SUCCESS)
            {
                if (resultCode != FKAttendDLL.RUN_END)
                {
                    throw new Exception($"Failed to get next user. (code: {resultCode})");
                }
                else break;
            }

            // The name call's result is discarded, so a failed lookup leaves the 256 spaces, which
            // Trim turns into an empty name.
            var enrollName = new string(' ', 256);
            _ = _compatibilityService.GetUserName(adaptorIdx, useStringId, enrollId, ref enrollName);

            // GetPrivilegeName throws for any privilege outside the four known values, which
            // aborts the whole read.
            users.Add(new User()
            {
                Id = enrollId,
                Name = enrollName.Trim(),
                PrivilegeId = privilege,
                PrivilegeName = GetPrivilegeName(privilege),
                BackupNumber = backupNumber,
            });
        }

        return users;
    }

    /// <summary>
    /// Groups rows by id in first-seen order, taking name and privilege from the first row and
    /// collecting every row's backup number. For example, rows (1, 0), (2, 0), (1, 1) give user 1
    /// with [0, 1] and user 2 with [0].
    /// </summary>
    private static List<UserWithBackups> MergeUsersById(List<User> users)
    {
        var usersWithBackup = new List<UserWithBackups>();
        var mergedIds = new Dictionary<string, bool>();

        foreach (var user in users)
        {
            var userId = user.Id ?? string.Empty;

            if (mergedIds.ContainsKey(userId)) continue;

            var backupNumbers = new List<int>();
            foreach (var user2 in users)
            {
                if (user2.Id == user.Id)
                {
                    backupNumbers.Add(user2.BackupNumber);
                }
            }

            var userWithBackup = new UserWithBackups
            {
                Id = user.Id ?? string.Empty,
                Name = user.Name?.Trim(),
                PrivilegeId = user.PrivilegeId,
                PrivilegeName = user.PrivilegeName,
                BackupNumbers = backupNumbers.ToArray(),
            };

            usersWithBackup.Add(userWithBackup);
            mergedIds[userId] = true;
        }

        return usersWithBackup;
    }

    /// <summary>
    /// Maps the four UserPrivilegeType values to display names and throws
    /// ArgumentOutOfRangeException for any other number.
    /// </summary>
    private static string GetPrivilegeName(int privilege) => privilege switch
    {
        (int)UserPrivilegeType.USER_DEFAULT => "Pengguna",
        (int)UserPrivilegeType.USER_MANAGER => "Manager",
        (int)UserPrivilegeType.USER_OPX => "Operator",
        (int)UserPrivilegeType.USER_SUPERVISOR => "Supervisor",
        _ => throw new ArgumentOutOfRangeException(nameof(privilege)),
    };

    /// <summary>
    /// Builds the per-address key, for example "all-users:dev1" for address "dev1".
    /// </summary>
    private static string GetAllUsersCacheKey(string addr) => Format(AllUsersCacheKeyFormat, addr);
}
