/*
 * Hides the split between devices that identify users by string ids and devices that use unsigned
 * numbers. IsStringIdSupported asks the device once and caches the answer per address for 30
 * minutes. Each other method takes that flag and calls either the string-id native function or its
 * numeric twin, parsing the id as uint first. A numeric-path id that is not a uint returns -5
 * without touching the device; all other codes come straight from the native library.
 */
using Microsoft.Extensions.Caching.Memory;
using TALRANIA.Models;

namespace TALRANIA.Services;

public class UserMachineCompatibilityService
{
    /// <summary>
    /// Entries this class writes use keys of the form "device-support-stringid:" followed by the
    /// address.
    /// </summary>
    private readonly IMemoryCache _cache;

    public UserMachineCompatibilityService(IMemoryCache cache)
    {
        _cache = cache;
    }

    /// <summary>
    /// A cached answer is returned unless forceRefresh is set; a forced call still queries the
    /// device and rewrites the entry. The key uses the address, not the adaptor index, so the same
    /// address on another index reuses the answer.
    /// </summary>
    public bool IsStringIdSupported(int adaptorIdx, string addr, bool forceRefresh = false)
    {
        var cacheKey = $"device-support-stringid:{addr}";
        if (!forceRefresh && _cache.TryGetValue(cacheKey, out bool support))
        {
            return support;
        }

        var result = FKAttendDLL.FK_GetIsSupportStringID(adaptorIdx);
        // Any result of 1 or more counts as support; zero and negative codes are treated as no
        // support. A negative code is a failed query: it is not cached, so the next call asks again.
        var resultBool = result >= 1;
        // The expiry is absolute: the entry lapses 30 minutes after it is written, however often
        // it is read.
        var cacheOption = new MemoryCacheEntryOptions()
            .SetAbsoluteExpiration(TimeSpan.FromMinutes(30));
        if (result >= 0) _cache.Set(cacheKey, resultBool, cacheOption);
        return resultBool;
    }

    /// <summary>
    /// Reads one user record per call. Callers loop until RUN_END after FK_ReadAllUserID, as
    /// UserService does. On the string path enrollId is reset to 32 spaces before each call, giving
    /// the native call a preset-length string; the id comes back untrimmed, and later lookups trim
    /// it.
    /// </summary>
    public int ReadNextUserId(
        int adaptorIdx, 
        bool useStringId,
        ref string enrollId,
        ref int backupNumber,
        ref int privilege,
        ref int enableFlag)
    {
        if (useStringId)
        {
            enrollId = new string(' ', 32);
            return FKAttendDLL.FK_GetAllUserID_StringID(adaptorIdx, ref enrollId, ref backupNumber, ref privilege, ref enableFlag);
        }
        else
        {
            uint id = 0;
            var result = FKAttendDLL.FK_GetAllUserID(adaptorIdx, ref id, ref backupNumber, ref privilege, ref enableFlag);
            // On any other code enrollId keeps its previous value, so callers check the result
            // before using it.
            if (result == FKAttendDLL.RUN_SUCCESS)
            {
                enrollId = id.ToString();
            }
            return result;
        }
    }

    /// <summary>
    /// Fills enrollName, which the caller sizes beforehand; ReadAllUsersFromDevice passes 256
    /// spaces. For example, id "42" reaches FK_GetUserName as 42u, while "A7" or "-1" fail uint
    /// parsing and return -5.
    /// </summary>
    public int GetUserName(
        int adaptorIdx, 
        bool useStringId,
        string enrollId,
        ref string enrollName)
    {
        int resultCode = 0;
        if (useStringId)
        {
            resultCode = FKAttendDLL.FK_GetUserName_StringID(adaptorIdx, enrollId, ref enrollName);
        }
        else
        {
            if (!uint.TryParse(enrollId, out var enrollIdInt))
            {
                return -5;
            }
            resultCode = FKAttendDLL.FK_GetUserName(adaptorIdx, enrollIdInt, ref enrollName);
        }
        return resultCode;
    }

    /// <summary>
    /// Writes a new name for the user; ids follow the same -5 rule on the numeric path.
    /// </summary>
    public int SetUserName(
        int adaptorIdx, 
        bool useStringId,
        string enrollId,
        string name)
    {
        int resultCode = 0;
        if (useStringId)
        {
            resultCode = FKAttendDLL.FK_SetUserName_StringID(adaptorIdx, enrollId, name);
        }
        else
        {
            if (!uint.TryParse(enrollId, out var enrollIdInt))
            {
                return -5;
            }
            
            resultCode = FKAttendDLL.FK_SetUserName(adaptorIdx, enrollIdInt, name);
        }
        return resultCode;
    }

    /// <summary>
    /// Sets the privilege for the given backup number of the user.
    /// </summary>
    public int ModifyPrivilege(
        int adaptorIdx,
        bool useStringId,
        string enrollId,
        int backupNumber,
        int privilege)
    {
        int resultCode = 0;
        if (useStringId)
        {
            resultCode = FKAttendDLL.FK_ModifyPrivilege_StringID(adaptorIdx, enrollId, backupNumber, privilege);
        }
        else
        {
            if (!uint.TryParse(enrollId, out var enrollIdInt))
            {
                return -5;
            }
            
            resultCode = FKAttendDLL.FK_ModifyPrivilege(adaptorIdx, enrollIdInt, backupNumber, privilege);
        }
        return resultCode;
    }
    
    /// <summary>
    /// Deletes the enrollment data stored under the given backup number for the user.
    /// </summary>
    public int DeleteEnrollData(
        int adaptorIdx,
        bool useStringId,
        string enrollId,
        int backupNumber)
    {
        int resultCode = 0;
        if (useStringId)
        {
            resultCode = FKAttendDLL.FK_DeleteEnrollData_StringID(adaptorIdx, enrollId, backupNumber);
        }
        else
        {
            if (!uint.TryParse(enrollId, out var enrollIdInt))
            {
                return -5;
            }
            resultCode = FKAttendDLL.FK_DeleteEnrollData(adaptorIdx, enrollIdInt, backupNumber);
        }
        return resultCode;
    }

    /// <summary>
    /// Sends enrollment bytes, privilege and a numeric password for the given backup number.
    /// </summary>
    public int PutEnrollData(
        int adaptorIdx,
        bool useStringId,
        string enrollId,
        int backupNumber,
        int privilege,
        byte[] enrollData,
        int password)
    {
        int resultCode = 0;
        if (useStringId)
        {
            resultCode = FKAttendDLL.FK_PutEnrollData_StringID(adaptorIdx, enrollId, backupNumber, privilege, enrollData, password);
        }
        else
        {
            if (!uint.TryParse(enrollId, out var enrollIdInt))
            {
                return -5;
            }
            resultCode = FKAttendDLL.FK_PutEnrollData(adaptorIdx, enrollIdInt, backupNumber, privilege, enrollData, password);
        }
        return resultCode;
    }

    /// <summary>
    /// Reads the enrollment data for one backup number. Privilege and password come back through
    /// ref, and enrollData is a buffer the caller allocates and passes in.
    /// </summary>
    public int GetEnrollData(
        int adaptorIdx,
        bool useStringId,
        string enrollId,
        int backupNumber,
        ref int privilege,
        byte[] enrollData,
        ref int password)
    {
        int resultCode = 0;
        if (useStringId)
        {
            resultCode = FKAttendDLL.FK_GetEnrollData_StringID(adaptorIdx, enrollId, backupNumber, ref privilege, enrollData, ref password);
        }
        else
        {
            if (!uint.TryParse(enrollId, out var enrollIdInt))
            {
                return -5;
            }
            resultCode = FKAttendDLL.FK_GetEnrollData(adaptorIdx, enrollIdInt, backupNumber, ref privilege, enrollData, ref password);
        }
        return resultCode;
    }

    /// <summary>
    /// Fetches the photo in two calls. The first, with the caller's buffer, reports the size in
    /// photoLength. If that size is positive, a new array of exactly that size replaces photo, a
    /// second call fills it, and its code is returned. A reported 2048 gives a 2048-byte array; a
    /// length of 0 leaves photo as passed and returns the first call's code.
    /// </summary>
    public int GetEnrollPhoto(
        int adaptorIdx,
        bool useStringId,
        string enrollId,
        ref byte[] photo,
        ref int photoLength)
    {
        int resultCode = 0;
        if (useStringId)
        {
            resultCode = FKAttendDLL.FK_GetEnrollPhoto_StringID(adaptorIdx, enrollId, photo, ref photoLength);
            if (photoLength > 0)
            {
                photo = new byte[photoLength];
                resultCode = FKAttendDLL.FK_GetEnrollPhoto_StringID(adaptorIdx, enrollId, photo, ref photoLength);
            }
        }
        else
        {
            if (!uint.TryParse(enrollId, out var enrollIdInt))
            {
                return -5;
            }
            resultCode = FKAttendDLL.FK_GetEnrollPhoto(adaptorIdx, enrollIdInt, photo, ref photoLength);
            if (photoLength > 0)
            {
                photo = new byte[photoLength];
                resultCode = FKAttendDLL.FK_GetEnrollPhoto(adaptorIdx, enrollIdInt, photo, ref photoLength);
            }
        }
        return resultCode;
    }

    /// <summary>
    /// Sends photo together with its length as the user's photo; ids follow the same -5 rule.
    /// </summary>
    public int SetEnrollPhoto(
        int adaptorIdx,
        bool useStringId,
        string enrollId,
        byte[] photo,
        int photoLength)
    {
        int resultCode = 0;
        if (useStringId)
        {
            resultCode = FKAttendDLL.FK_SetEnrollPhoto_StringID(adaptorIdx, enrollId, photo, photoLength);
        }
        else
        {
            if (!uint.TryParse(enrollId, out var enrollIdInt))
            {
                return -5;
            }
            resultCode = FKAttendDLL.FK_SetEnrollPhoto(adaptorIdx, enrollIdInt, photo, photoLength);
        }
        return resultCode;
    }

    /// <summary>
    /// Reads one attendance log entry per call, looped like ReadNextUserId. The string path uses
    /// the work-code variant and resets enrollId to 32 spaces first. The numeric path calls a
    /// function with no work code, so on success workCode is set to 0 and the id becomes text.
    /// </summary>
    public int ReadNextAttendanceLog(
        int adaptorIdx,
        bool useStringId,
        ref string enrollId,
        ref int verifyMode,
        ref int inOutMode,
        ref DateTime dateTime,
        ref int workCode)
    {
        if (useStringId)
        {
            enrollId = new string(' ', 32);
            return FKAttendDLL.FK_GetGeneralLogData_StringID_Workcode(adaptorIdx, ref enrollId, ref verifyMode, ref inOutMode, ref dateTime, ref workCode);
        }
        else
        {
            uint id = 0;
            var result = FKAttendDLL.FK_GetGeneralLogData(adaptorIdx, ref id, ref verifyMode, ref inOutMode, ref dateTime);
            if (result == FKAttendDLL.RUN_SUCCESS)
            {
                enrollId = id.ToString();
                workCode = 0;
            }
            return result;
        }
    }
}
