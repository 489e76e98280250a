// STAND-IN, not the terminal SDK. FKAttendDLL wraps a Windows-only native library that no registry
// serves; this class library answers the calls that 001_API and 003_TALRANIA make, written from those
// callers alone. The terminals live in memory, seeded from the JSON file named by the environment
// variable FKATTEND_TERMINALS, else from terminals.json beside the program. USB enroll exports are
// JSON files of the same enroll records plus their text-ID width (see usb-export.json).
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

public enum UserPrivilegeType { USER_DEFAULT = 0, USER_MANAGER = 1, USER_OPX = 2, USER_SUPERVISOR = 4 }

public enum FK_DOORMODE
{
    FK_CLOSEDOOR = 1, FK_HANDOPEN, FK_PROGOPEN, FK_PROGCLOSE, FK_IALLEGALOPEN, FK_ALLEGALCLOSE,
    FK_COVEROPEN, FK_COVERCLOSE, FK_OPENDOOR, FK_OPENDOOR_FORCE, FK_FIREOPEN = 13
}

public enum FKAttendanceCommandReturn
{
    RUN_SUCCESS = FKAttendDLL.RUN_SUCCESS,
    DATAARRAY_END = FKAttendDLL.RUN_END,
    NO_UPDATE_DATA = FKAttendDLL.NO_UPDATE_DATA
}

public enum ReturnValue { RUN_SUCCESS = FKAttendDLL.RUN_SUCCESS, RUN_FAIL = FKAttendDLL.RUN_FAIL }

[StructLayout(LayoutKind.Sequential)]
public struct TIME_SLOT
{
    public byte StartHour;
    public byte StartMinute;
    public byte EndHour;
    public byte EndMinute;
}

/// <summary>Password and card enroll data: the text in a zero-padded 40-byte buffer.</summary>
public static class CardPwdReference
{
    public static byte[] getCard(string card) => ToBuffer(card);

    public static byte[] getPWD(string pwd) => ToBuffer(pwd);

    public static string GetCardOrPwdWithStr(byte[] data)
    {
        int end = Array.IndexOf(data, (byte)0);
        return Encoding.UTF8.GetString(data, 0, end < 0 ? data.Length : end);
    }

    private static byte[] ToBuffer(string text)
    {
        var buffer = new byte[40];
        var bytes = Encoding.UTF8.GetBytes(text);
        Array.Copy(bytes, buffer, Math.Min(bytes.Length, buffer.Length - 1));
        return buffer;
    }
}

public static class FKAttendDLL
{
    public const int RUN_SUCCESS = 1;
    public const int RUN_END = -7;
    internal const int NOT_SUPPORTED = 0, RUN_FAIL = -1, WRONG_PASSWORD = -2, NOT_CONNECTED = -3,
        NO_TERMINAL = -4, INVALID_PARAM = -5, NOT_FOUND = -6, NO_UPDATE_DATA = -8, FILE_ERROR = -9;

    public static int nCommHandleIndex;

    private sealed class Enroll
    {
        public string Id { get; set; } = "";
        public int BackupNumber { get; set; }
        public int Privilege { get; set; }
        public string Name { get; set; } = "";
        public byte[] Data { get; set; } = [];
    }

    private sealed class Log
    {
        public string Id { get; set; } = "";
        public int VerifyMode { get; set; }
        public int InOutMode { get; set; }
        public DateTime Time { get; set; }
        public int WorkCode { get; set; }
    }

    private sealed class Terminal
    {
        public string Address { get; set; } = "";
        public int Password { get; set; }
        public string SerialNumber { get; set; } = "";
        public string BackupNumber { get; set; } = "";
        public string ProductCode { get; set; } = "";
        public bool StringId { get; set; }
        public List<Enroll> Users { get; set; } = [];
        public List<Log> Logs { get; set; } = [];
        public DateTime Clock { get; set; }
        public Dictionary<string, byte[]> Photos { get; } = [];
    }

    private sealed class UsbFile
    {
        public int StringIdWidth { get; set; }
        public List<Enroll> Records { get; set; } = [];
    }

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private static readonly object Gate = new();
    private static List<Terminal>? terminals;
    private static int lastHandle;
    private static readonly Dictionary<int, Terminal> Handles = [];
    private static readonly Dictionary<int, Queue<Enroll>> UserWalks = [];
    private static readonly Dictionary<int, Queue<Log>> LogWalks = [];
    private static readonly Dictionary<int, (int Width, Queue<Enroll> Left)> UsbWalks = [];

    private static List<Terminal> Terminals => terminals ??= JsonSerializer.Deserialize<List<Terminal>>(
        File.ReadAllText(Environment.GetEnvironmentVariable("FKATTEND_TERMINALS")
            ?? Path.Combine(AppContext.BaseDirectory, "terminals.json")), Json)!;

    private static Terminal? Live(int handle) => Handles.GetValueOrDefault(handle);

    private static Enroll? Find(Terminal t, string id, int backupNumber) =>
        t.Users.Find(u => u.Id == id && u.BackupNumber == backupNumber);

    private static int WithId(int result, string text, ref uint id) =>
        result == RUN_SUCCESS && !uint.TryParse(text, out id) ? INVALID_PARAM : result;

    public static string ReturnResultPrint(int code) => code switch
    {
        RUN_SUCCESS => "Success.",
        NOT_SUPPORTED => "Not supported by the terminal.",
        RUN_FAIL => "Failed.",
        WRONG_PASSWORD => "Wrong communication password.",
        NOT_CONNECTED => "No open connection for this handle.",
        NO_TERMINAL => "No terminal answers at this address.",
        INVALID_PARAM => "Invalid parameter.",
        NOT_FOUND => "No such enroll data.",
        RUN_END => "End of data.",
        NO_UPDATE_DATA => "No log data.",
        FILE_ERROR => "The file is missing or unreadable.",
        _ => $"Unknown result code {code}."
    };

    public static string GetStringVerifyMode(int verifyMode) => verifyMode switch
    {
        1 => "FP",
        2 => "PASS",
        3 => "CARD",
        _ => "--"
    };

    public static void GetIoModeAndDoorMode(int packed, ref int ioMode, ref int doorMode, ref int inOutMode)
    {
        ioMode = packed & 0xFF;
        doorMode = (packed >> 8) & 0xFF;
        inOutMode = (packed >> 16) & 0xFF;
    }

    public static int FK_ConnectNet(int machineNumber, string ip, int port, int timeout, int protocol, int password, int license)
    {
        lock (Gate)
        {
            var t = Terminals.Find(x => x.Address == $"{ip}:{port}");
            if (t == null) return NO_TERMINAL;
            if (t.Password != password) return WRONG_PASSWORD;
            Handles[++lastHandle] = t;
            return lastHandle;
        }
    }

    public static int FK_DisConnect(int handle)
    {
        lock (Gate)
        {
            UserWalks.Remove(handle);
            LogWalks.Remove(handle);
            return Handles.Remove(handle) ? RUN_SUCCESS : NOT_CONNECTED;
        }
    }

    public static int FK_EnableDevice(int handle, int enable)
    {
        lock (Gate) return Live(handle) == null ? NOT_CONNECTED : RUN_SUCCESS;
    }

    public static int FK_SaveEnrollData(int handle) => FK_EnableDevice(handle, 1);

    public static int FK_GetDeviceStatus(int handle, int index, ref int value)
    {
        lock (Gate) return Live(handle) == null ? NOT_CONNECTED : NOT_SUPPORTED;
    }

    public static int FK_GetProductData(int handle, int index, ref string value)
    {
        lock (Gate)
        {
            var t = Live(handle);
            if (t == null) return NOT_CONNECTED;
            string? item = index switch { 1 => t.SerialNumber, 2 => t.BackupNumber, 3 => t.ProductCode, _ => null };
            if (item == null) return NOT_SUPPORTED;
            value = item;
            return RUN_SUCCESS;
        }
    }

    public static int FK_GetDeviceInfo(int handle, int index, ref int value)
    {
        lock (Gate)
        {
            var t = Live(handle);
            if (t == null) return NOT_CONNECTED;
            if (index != 1) return NOT_SUPPORTED;
            value = t.Users.Where(u => u.Privilege != 0).Select(u => u.Id).Distinct().Count();
            return RUN_SUCCESS;
        }
    }

    public static int FK_SetDeviceTime(int handle, DateTime time)
    {
        lock (Gate)
        {
            var t = Live(handle);
            if (t == null) return NOT_CONNECTED;
            t.Clock = time;
            return RUN_SUCCESS;
        }
    }

    public static int FK_GetIsSupportStringID(int handle)
    {
        lock (Gate)
        {
            var t = Live(handle);
            return t == null ? NOT_CONNECTED : t.StringId ? 1 : 0;
        }
    }

    public static int FK_ReadAllUserID(int handle)
    {
        lock (Gate)
        {
            var t = Live(handle);
            if (t == null) return NOT_CONNECTED;
            UserWalks[handle] = new Queue<Enroll>(t.Users);
            return RUN_SUCCESS;
        }
    }

    public static int FK_GetAllUserID_StringID(int handle, ref string enrollId, ref int backupNumber, ref int privilege, ref int enable)
    {
        lock (Gate)
        {
            if (Live(handle) == null) return NOT_CONNECTED;
            if (!UserWalks.TryGetValue(handle, out var left) || !left.TryDequeue(out var u)) return RUN_END;
            enrollId = u.Id;
            backupNumber = u.BackupNumber;
            privilege = u.Privilege;
            enable = 1;
            return RUN_SUCCESS;
        }
    }

    public static int FK_GetAllUserID(int handle, ref uint enrollId, ref int backupNumber, ref int privilege, ref int enable)
    {
        string id = "";
        return WithId(FK_GetAllUserID_StringID(handle, ref id, ref backupNumber, ref privilege, ref enable), id, ref enrollId);
    }

    public static int FK_GetUserName_StringID(int handle, string enrollId, ref string name)
    {
        lock (Gate)
        {
            var t = Live(handle);
            if (t == null) return NOT_CONNECTED;
            var u = t.Users.Find(x => x.Id == enrollId);
            if (u == null) return NOT_FOUND;
            name = u.Name;
            return RUN_SUCCESS;
        }
    }

    public static int FK_GetUserName(int handle, uint enrollId, ref string name) =>
        FK_GetUserName_StringID(handle, enrollId.ToString(), ref name);

    public static int FK_SetUserName_StringID(int handle, string enrollId, string name)
    {
        lock (Gate)
        {
            var t = Live(handle);
            if (t == null) return NOT_CONNECTED;
            var records = t.Users.FindAll(x => x.Id == enrollId);
            if (records.Count == 0) return NOT_FOUND;
            records.ForEach(x => x.Name = name);
            return RUN_SUCCESS;
        }
    }

    public static int FK_SetUserName(int handle, uint enrollId, string name) =>
        FK_SetUserName_StringID(handle, enrollId.ToString(), name);

    public static int FK_ModifyPrivilege_StringID(int handle, string enrollId, int backupNumber, int privilege)
    {
        lock (Gate)
        {
            var t = Live(handle);
            if (t == null) return NOT_CONNECTED;
            var u = Find(t, enrollId, backupNumber);
            if (u == null) return NOT_FOUND;
            u.Privilege = privilege;
            return RUN_SUCCESS;
        }
    }

    public static int FK_ModifyPrivilege(int handle, uint enrollId, int backupNumber, int privilege) =>
        FK_ModifyPrivilege_StringID(handle, enrollId.ToString(), backupNumber, privilege);

    public static int FK_DeleteEnrollData_StringID(int handle, string enrollId, int backupNumber)
    {
        lock (Gate)
        {
            var t = Live(handle);
            if (t == null) return NOT_CONNECTED;
            var u = Find(t, enrollId, backupNumber);
            if (u == null) return NOT_FOUND;
            t.Users.Remove(u);
            if (!t.Users.Exists(x => x.Id == enrollId)) t.Photos.Remove(enrollId);
            return RUN_SUCCESS;
        }
    }

    public static int FK_DeleteEnrollData(int handle, uint enrollId, int backupNumber) =>
        FK_DeleteEnrollData_StringID(handle, enrollId.ToString(), backupNumber);

    public static int FK_PutEnrollData_StringID(int handle, string enrollId, int backupNumber, int privilege, byte[] enrollData, int password)
    {
        lock (Gate)
        {
            var t = Live(handle);
            if (t == null) return NOT_CONNECTED;
            var u = Find(t, enrollId, backupNumber);
            if (u == null)
            {
                u = new Enroll { Id = enrollId, BackupNumber = backupNumber, Name = t.Users.Find(x => x.Id == enrollId)?.Name ?? "" };
                t.Users.Add(u);
            }
            u.Privilege = privilege;
            u.Data = (byte[])enrollData.Clone();
            return RUN_SUCCESS;
        }
    }

    public static int FK_PutEnrollData(int handle, uint enrollId, int backupNumber, int privilege, byte[] enrollData, int password) =>
        FK_PutEnrollData_StringID(handle, enrollId.ToString(), backupNumber, privilege, enrollData, password);

    public static int FK_GetEnrollData_StringID(int handle, string enrollId, int backupNumber, ref int privilege, byte[] enrollData, ref int password)
    {
        lock (Gate)
        {
            var t = Live(handle);
            if (t == null) return NOT_CONNECTED;
            var u = Find(t, enrollId, backupNumber);
            if (u == null) return NOT_FOUND;
            Array.Copy(u.Data, enrollData, Math.Min(u.Data.Length, enrollData.Length));
            privilege = u.Privilege;
            password = 0;
            return RUN_SUCCESS;
        }
    }

    public static int FK_GetEnrollData(int handle, uint enrollId, int backupNumber, ref int privilege, byte[] enrollData, ref int password) =>
        FK_GetEnrollData_StringID(handle, enrollId.ToString(), backupNumber, ref privilege, enrollData, ref password);

    public static int FK_SetEnrollPhoto_StringID(int handle, string enrollId, byte[] photo, int length)
    {
        lock (Gate)
        {
            var t = Live(handle);
            if (t == null) return NOT_CONNECTED;
            t.Photos[enrollId] = photo[..Math.Clamp(length, 0, photo.Length)];
            return RUN_SUCCESS;
        }
    }

    public static int FK_SetEnrollPhoto(int handle, uint enrollId, byte[] photo, int length) =>
        FK_SetEnrollPhoto_StringID(handle, enrollId.ToString(), photo, length);

    public static int FK_GetEnrollPhoto_StringID(int handle, string enrollId, byte[] photo, ref int length)
    {
        lock (Gate)
        {
            var t = Live(handle);
            length = 0;
            if (t == null) return NOT_CONNECTED;
            if (!t.Photos.TryGetValue(enrollId, out var stored)) return NOT_FOUND;
            length = stored.Length;
            Array.Copy(stored, photo, Math.Min(stored.Length, photo.Length));
            return RUN_SUCCESS;
        }
    }

    public static int FK_GetEnrollPhoto(int handle, uint enrollId, byte[] photo, ref int length) =>
        FK_GetEnrollPhoto_StringID(handle, enrollId.ToString(), photo, ref length);

    public static int FK_LoadGeneralLogData(int handle, int readMark)
    {
        lock (Gate)
        {
            var t = Live(handle);
            if (t == null) return NOT_CONNECTED;
            if (t.Logs.Count == 0) return NO_UPDATE_DATA;
            LogWalks[handle] = new Queue<Log>(t.Logs);
            return RUN_SUCCESS;
        }
    }

    public static int FK_GetGeneralLogData_StringID_Workcode(int handle, ref string enrollId, ref int verifyMode, ref int inOutMode, ref DateTime time, ref int workCode)
    {
        lock (Gate)
        {
            if (Live(handle) == null) return NOT_CONNECTED;
            if (!LogWalks.TryGetValue(handle, out var left) || !left.TryDequeue(out var log)) return RUN_END;
            enrollId = log.Id;
            verifyMode = log.VerifyMode;
            inOutMode = log.InOutMode;
            time = log.Time;
            workCode = log.WorkCode;
            return RUN_SUCCESS;
        }
    }

    public static int FK_GetGeneralLogData(int handle, ref uint enrollId, ref int verifyMode, ref int inOutMode, ref DateTime time)
    {
        string id = "";
        int workCode = 0;
        return WithId(FK_GetGeneralLogData_StringID_Workcode(handle, ref id, ref verifyMode, ref inOutMode, ref time, ref workCode), id, ref enrollId);
    }

    public static int FK_USBReadAllEnrollDataFromFile(int handle, string path)
    {
        try
        {
            var file = JsonSerializer.Deserialize<UsbFile>(File.ReadAllText(path), Json)!;
            lock (Gate) UsbWalks[handle] = (file.StringIdWidth, new Queue<Enroll>(file.Records));
            return RUN_SUCCESS;
        }
        catch
        {
            return FILE_ERROR;
        }
    }

    public static int FK_GetUSBEnrollDataIsSupportStringID(int handle)
    {
        lock (Gate) return UsbWalks.TryGetValue(handle, out var walk) ? walk.Width : INVALID_PARAM;
    }

    public static int FK_USBGetOneEnrollData_StringID(int handle, ref string enrollId, ref int backupNumber, ref int privilege, byte[] enrollData, ref int password, ref int enable, ref string name)
    {
        lock (Gate)
        {
            if (!UsbWalks.TryGetValue(handle, out var walk)) return INVALID_PARAM;
            if (!walk.Left.TryDequeue(out var u)) return RUN_END;
            enrollId = u.Id;
            backupNumber = u.BackupNumber;
            privilege = u.Privilege;
            Array.Copy(u.Data, enrollData, Math.Min(u.Data.Length, enrollData.Length));
            password = 0;
            enable = 1;
            name = u.Name;
            return RUN_SUCCESS;
        }
    }

    public static int FK_USBGetOneEnrollData(int handle, ref uint enrollId, ref int backupNumber, ref int privilege, byte[] enrollData, ref int password, ref int enable, ref string name)
    {
        string id = "";
        return WithId(FK_USBGetOneEnrollData_StringID(handle, ref id, ref backupNumber, ref privilege, enrollData, ref password, ref enable, ref name), id, ref enrollId);
    }
}
