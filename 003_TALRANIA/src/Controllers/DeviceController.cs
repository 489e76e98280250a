/*
 * Exposes an ASP.NET Core API over a native attendance-device library (FKAttendDLL) for four jobs:
 * reading device identity, pulling attendance logs, parsing enrollment records from a USB export
 * file, and setting the device clock. The device handlers take a connection index from
 * HttpContext.Items["comIdx"], defaulting to 0, and call the library with it. Identity reads and
 * the clock change sit between FK_EnableDevice(…, 0) and FK_EnableDevice(…, 1), and on success the
 * handlers close the link through the per-instance CONN. The USB import uses the static
 * FKAttendDLL.nCommHandleIndex instead of the request's index. It reuses one byte buffer for every
 * record and turns each record into a UsbEnrollUser through BuildUsbEnrollUserFromBuffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TALRANIA.Models;
using TALRANIA.Utils;
using Microsoft.AspNetCore.Mvc;
using TALRANIA.Services;

namespace TALRANIA.Controllers;

[Route("api/v1/devices")]
[ApiController]
[Produces("application/json")]
public class DeviceController : ControllerBase
{
    /// <summary>
    /// Created once per controller instance in the constructor; handlers use it only to close the
    /// device link for the request's index.
    /// </summary>
    private readonly Connection CONN;
    private readonly UserMachineCompatibilityService compatibilityService;

    /// <summary>
    /// Byte lengths of the slices cut from the enrollment buffer for each kind of credential; the
    /// import allocates its shared buffer with PALMVEIN_DATA_SIZE (20080), which also covers the
    /// 1680, 20080 and 40 byte slices.
    /// </summary>
    private const int FP_DATA_SIZE = 1680;
    private const int FACE_DATA_SIZE = 20080;
    private const int PWD_DATA_SIZE = 40;
    private const int PALMVEIN_DATA_SIZE = 20080;

    /// <summary>
    /// Copies the first len bytes into a new array and base64-encodes it, so a len of zero or less
    /// yields null for that credential field. Example: len 1680 gives 1680 bytes and a
    /// 2240-character string. The buffer must hold at least len bytes or Array.Copy throws.
    /// </summary>
    private static string? ToBase64(byte[] buffer, int len)
    {
        if (len <= 0) return null;
        var slice = new byte[len];
        Array.Copy(buffer, slice, len);
        return Convert.ToBase64String(slice);
    }

    private static string? DecodeCardOrPwd(byte[] buffer, int len)
    {
        if (len <= 0) return null;
        // Buat slice dari buffer asli (tanpa memotong raw menjadi string text dulu)
        var slice = new byte[len];
        Array.Copy(buffer, slice, len);
        // The fixed-length byte slice goes straight to CardPwdReference, so any padding or bytes
        // after a terminator are passed along for it to interpret.
        return CardPwdReference.GetCardOrPwdWithStr(slice);
    }

    private static string GetVerifyModeString(int verifyMode)
    {
        // The library's text is preferred; the custom mapping is used when the library returns
        // "--" or an empty string for an unknown mode.
        var str = FKAttendDLL.GetStringVerifyMode(verifyMode);
        if (str != "--" && !string.IsNullOrEmpty(str))
        {
            return str;
        }
        return GeneralUtils.GetStringVerifyModeCustom(verifyMode);
    }

    public DeviceController(UserMachineCompatibilityService compatibilityService)
    {
        CONN = new Connection();
        this.compatibilityService = compatibilityService;
    }


    [HttpPost("verify")]
    public IActionResult GetDeviceInfo()
    {
        // The index comes from HttpContext.Items; if the item is missing or not an int, index 0 is
        // used.
        var comIdx = (HttpContext.Items["comIdx"] as int?) ?? 0;

        string serial_number = "";
        string backup_number = "";
        string product_code = "";
        int numbers_of_manager = 0;

        FKAttendDLL.FK_EnableDevice(comIdx, 0);

        // Indexes 1, 2 and 3 fill serial, backup number and product code in that order. The
        // helpers' return codes are discarded, so a failed read leaves the field at its "" or 0
        // starting value.
        FuncGetProductData(comIdx, 1, ref serial_number);
        FuncGetProductData(comIdx, 2, ref backup_number);
        FuncGetProductData(comIdx, 3, ref product_code);
        FuncGetDeviceInfo(comIdx, 1, ref numbers_of_manager);

        FKAttendDLL.FK_EnableDevice(comIdx, 1);
        CONN.CloseNet(comIdx);

        return Ok(new Models.Device
        {
            serial_number = serial_number,
            backup_number = backup_number,
            product_code = product_code,
            numbers_of_manager = numbers_of_manager
        });
    }

    [HttpGet("attendance-logs")]
    public IActionResult GetLogs([FromQuery] GetAttendanceLogsRequest req)
    {
        var comIdx = (HttpContext.Items["comIdx"] as int?) ?? 0;
        var address = (HttpContext.Items["address"] as string) ?? "";
        // Decides whether the compatibility service reads user IDs as strings or as numbers for
        // this index and address.
        var supportStringId = compatibilityService.IsStringIdSupported(comIdx, address);

        var response = new List<GetAttendanceLogsResponse>();
        // Loads the device's general log into the library first; ReadNextAttendanceLog then walks
        // that loaded set.
        var vnResultCode = FKAttendDLL.FK_LoadGeneralLogData(comIdx, 0);
        if (vnResultCode != (int)FKAttendanceCommandReturn.RUN_SUCCESS)
        {
            // NO_UPDATE_DATA means there are no logs to return, so it becomes an empty successful
            // list instead of an error.
            if (vnResultCode == (int)FKAttendanceCommandReturn.NO_UPDATE_DATA)
            {
                CONN.CloseNet(comIdx);
                return Ok(GeneralResponse.Ok(response));
            }
            CONN.CloseNet(comIdx);
            return Problem(FKAttendDLL.ReturnResultPrint(vnResultCode));
        }

        // These locals are overwritten through ref on each read; each iteration copies their
        // current values into a new response object.
        string stringIdUserId = string.Empty;
        int verifyMode = 0;
        int ioMode = 0;
        int workCode = 0;
        DateTime time = DateTime.MinValue;

        // Reading continues only while the call returns RUN_SUCCESS. The first other code ends the
        // loop and is checked below.
        while ((vnResultCode = compatibilityService.ReadNextAttendanceLog(comIdx, supportStringId, ref stringIdUserId, ref verifyMode, ref ioMode, ref time, ref workCode)) == (int)FKAttendanceCommandReturn.RUN_SUCCESS)
        {
            // Pin is trimmed because the ID may come back padded. InOutRaw keeps the numeric I/O
            // mode next to its text form.
            response.Add(new GetAttendanceLogsResponse
            {
                Pin = stringIdUserId.Trim(),
                Verify = GetVerifyModeString(verifyMode),
                InOut = GeneralUtils.GetIOmodeToString(ioMode),
                InOutRaw = ioMode,
                Datetime = time,
                WorkCode = Convert.ToString(workCode)
            });
        }

        // -7 = DataArray End — normal and expected, not an error
        if (vnResultCode != (int)FKAttendanceCommandReturn.DATAARRAY_END)
        {
            // Any stop code other than end-of-data discards the entries gathered so far and
            // returns a problem response with the library's message.
            return Problem(FKAttendDLL.ReturnResultPrint(vnResultCode));
        }

        CONN.CloseNet(comIdx);
        return Ok(GeneralResponse.Ok(response));
    }

    private long FuncGetProductData(int adaptorIdx, int anIndex, ref string astrItem)
    {
        long vlResultCode;
        // The native call writes into a pre-sized string, so it is filled with 256 spaces to give
        // the call room. Trailing padding is trimmed on success.
        var vstrReadData = new string(' ', 256);
        vlResultCode = FKAttendDLL.FK_GetProductData(adaptorIdx, anIndex, ref vstrReadData);
        if (vlResultCode != (int)FKAttendanceCommandReturn.RUN_SUCCESS)
        {
            return vlResultCode;
        }
        else
        {
            // astrItem is written only on success; on failure the caller's value stays as it was
            // and the code is returned.
            astrItem = vstrReadData.Trim();
        }
        return vlResultCode;
    }

    private long FuncGetDeviceInfo(int adaptorIdx, int anIndex, ref int val)
    {
        long vlResultCode;
        var vnValue = 0;
        // Same pattern as FuncGetProductData: val changes only when the call succeeds.
        vlResultCode = FKAttendDLL.FK_GetDeviceInfo(adaptorIdx, anIndex, ref vnValue);
        if (vlResultCode != (int)FKAttendanceCommandReturn.RUN_SUCCESS)
        {
            return vlResultCode;
        }
        else
        {
            val = vnValue;
        }
        return vlResultCode;
    }

    // ------------------------------------------------------------
    // HELPER UNTUK PARSE HASIL FK_USBGetOneEnrollData / _StringID
    // ------------------------------------------------------------
    private UsbEnrollUser BuildUsbEnrollUserFromBuffer(
        string enrollNumber,
        int backupNumber,
        int privilege,
        int enableFlag,
        string enrollName,
        byte[] enrollDataBuffer,
        int curPassword)
    {
        string? fp = null;
        string? pwd = null;
        string? card = null;
        string? face = null;
        string? palmVein = null;

        // The backup number decides which single field is filled. 0–9 is a fingerprint (1680 bytes
        // as base64), 10 is a password and 11 a card (40 bytes decoded), 12 is a face, and 13–16
        // is palm vein (20080 bytes as base64). Any other value leaves all five fields null.
        // Example: backupNumber 11 sets only Card, from the first 40 bytes.
        if (backupNumber >= 0 && backupNumber <= 9)
        {
            fp = ToBase64(enrollDataBuffer, FP_DATA_SIZE);
        }
        else if (backupNumber == 10)
        {
            pwd = DecodeCardOrPwd(enrollDataBuffer, PWD_DATA_SIZE);
        }
        else if (backupNumber == 11)
        {
            card = DecodeCardOrPwd(enrollDataBuffer, PWD_DATA_SIZE);
        }
        else if (backupNumber == 12)
        {
            face = ToBase64(enrollDataBuffer, FACE_DATA_SIZE);
        }
        else if (backupNumber >= 13 && backupNumber <= 16)
        {
            palmVein = ToBase64(enrollDataBuffer, PALMVEIN_DATA_SIZE);
        }

        return new UsbEnrollUser
        {
            EnrollNumber = enrollNumber,
            BackupNumber = backupNumber,
            Privilege = privilege,
            EnableFlag = enableFlag,
            EnrollName = enrollName,
            Fp = fp,
            Pwd = pwd,
            Card = card,
            Face = face,
            PalmVein = palmVein
        };
    }

    // ------------------------------------------------------------
    // IMPORT ENROLL FROM FILE (USB)
    //  - FK_USBReadAllEnrollDataFromFile
    //  - loop FK_USBGetOneEnrollData_StringID / FK_USBGetOneEnrollData
    // ------------------------------------------------------------
    [HttpPost("import-enroll-from-file")]
    public IActionResult ImportEnrollFromFile([FromBody] ImportEnrollFromFileRequest req)
    {
        Console.WriteLine("=== [ImportEnroll] START ===");
        Console.WriteLine($"[ImportEnroll] Raw request: FilePath='{req.FilePath}', FKFirmware='{req.FKFirmware}'");

        try
        {
            // Validate input
            if (string.IsNullOrWhiteSpace(req.FilePath))
            {
                Console.WriteLine("[ImportEnroll] ERROR: FilePath kosong.");
                return BadRequest("File path tidak boleh kosong.");
            }

            // The path is checked on the filesystem of the machine running this API, not the
            // client's.
            if (!System.IO.File.Exists(req.FilePath))
            {
                Console.WriteLine("[ImportEnroll] ERROR: File tidak ditemukan di path: " + req.FilePath);
                return BadRequest("File path tidak valid atau file tidak ditemukan.");
            }

            Console.WriteLine("[ImportEnroll] File ditemukan: " + req.FilePath);

            // Pastikan working directory di folder aplikasi
            var appDir = AppContext.BaseDirectory;
            Console.WriteLine("[ImportEnroll] AppContext.BaseDirectory = " + appDir);
            Console.WriteLine("[ImportEnroll] Current Directory (SEBELUM) = " + Directory.GetCurrentDirectory());

            // This changes the working directory for the whole process, not just this request, and
            // it stays changed after the handler returns.
            Directory.SetCurrentDirectory(appDir);

            Console.WriteLine("[ImportEnroll] Current Directory (SESUDAH) = " + Directory.GetCurrentDirectory());

            const string UDISK_READ_FIRMWARE = "HS105";

            Console.WriteLine($"[ImportEnroll] Call FK_SetUDiskFileFKModel with firmware = '{UDISK_READ_FIRMWARE}'");

            Console.WriteLine($"[ImportEnroll] Call FK_USBReadAllEnrollDataFromFile with path = '{req.FilePath}'");

            // Loads the whole file into the library's state under the static handle. The
            // per-record calls below then read through that loaded data one record at a time.
            int vResultCode = FKAttendDLL.FK_USBReadAllEnrollDataFromFile(
                FKAttendDLL.nCommHandleIndex,
                req.FilePath
            );
            Console.WriteLine($"[ImportEnroll] FK_USBReadAllEnrollDataFromFile result code = {vResultCode}");

            if (vResultCode != (int)FKAttendanceCommandReturn.RUN_SUCCESS)
            {
                string msg = FKAttendDLL.ReturnResultPrint(vResultCode);
                Console.WriteLine($"[ImportEnroll] ERROR di FK_USBReadAllEnrollDataFromFile. Code={vResultCode}, Msg='{msg}'");
                return Problem(
                    $"Step 2 (USBReadAllEnrollDataFromFile) gagal. Code={vResultCode}, Msg={msg}",
                    statusCode: 500
                );
            }

            var enrollUsers = new List<UsbEnrollUser>();
            // The same buffer is passed to every native read. BuildUsbEnrollUserFromBuffer copies
            // the bytes it needs into new arrays, so overwriting the buffer on the next record
            // does not change users already added.
            var enrollDataBuffer = new byte[PALMVEIN_DATA_SIZE];

            int BackupNumber = 0;
            int EnableFlag = 0;
            string EnrollName = "";
            string EnrollNumber = "";
            uint EnrollNumberRaw = 0;
            int Privilege = 0;
            int CurPassword = 0;

            // Pilih mode StringID / Numeric
            Console.WriteLine("[ImportEnroll] Call FK_GetUSBEnrollDataIsSupportStringID");
            // A value of 1 or more selects string IDs. A value of 32 gives a 32-character number
            // buffer; any other positive value gives 16. Zero or less takes the numeric path.
            int supportStringId = FKAttendDLL.FK_GetUSBEnrollDataIsSupportStringID(FKAttendDLL.nCommHandleIndex);
            Console.WriteLine($"[ImportEnroll] supportStringId = {supportStringId}");

            int totalRecord = 0;

            // Mode StringID
            if (supportStringId >= 1)
            {
                Console.WriteLine("[ImportEnroll] MODE: String ID");

                while (true)
                {
                    // Both strings are rebuilt as space-filled buffers before each call. A value
                    // left by the previous record would otherwise be the buffer handed to the next
                    // call.
                    EnrollName = new string(' ', 256);
                    EnrollNumber = supportStringId == 32
                        ? new string(' ', 32)
                        : new string(' ', 16);

                    vResultCode = FKAttendDLL.FK_USBGetOneEnrollData_StringID(
                        FKAttendDLL.nCommHandleIndex,
                        ref EnrollNumber,
                        ref BackupNumber,
                        ref Privilege,
                        enrollDataBuffer,
                        ref CurPassword,
                        ref EnableFlag,
                        ref EnrollName
                    );

                    if (vResultCode != (int)FKAttendanceCommandReturn.RUN_SUCCESS)
                    {
                        Console.WriteLine($"[ImportEnroll] FK_USBGetOneEnrollData_StringID result code = {vResultCode}");

                        // End-of-data is turned into RUN_SUCCESS and breaks the loop, so the
                        // normal finish passes the check after the loop. Any other code returns a
                        // 500 at once.
                        if (vResultCode == (int)FKAttendanceCommandReturn.DATAARRAY_END)
                        {
                            Console.WriteLine("[ImportEnroll] DataArray END (String ID). Stop loop.");
                            vResultCode = (int)FKAttendanceCommandReturn.RUN_SUCCESS;
                            break;
                        }

                        string msg = FKAttendDLL.ReturnResultPrint(vResultCode);
                        Console.WriteLine($"[ImportEnroll] ERROR di FK_USBGetOneEnrollData_StringID. Code={vResultCode}, Msg='{msg}'");
                        return Problem(
                            $"Step 3A (USBGetOneEnrollData_StringID) gagal. Code={vResultCode}, Msg={msg}",
                            statusCode: 500
                        );
                    }

                    // The ID and name are trimmed to drop the space padding of the fixed-size
                    // buffers.
                    string enrollNumberStr = EnrollNumber.Trim();
                    string enrollNameStr = EnrollName?.Trim() ?? string.Empty;

                    Console.WriteLine(
                        $"[ImportEnroll] Got record (StringID): EnrollNumber='{enrollNumberStr}', Name='{enrollNameStr}', BackupNumber={BackupNumber}, Privilege={Privilege}, EnableFlag={EnableFlag}"
                    );

                    var user = BuildUsbEnrollUserFromBuffer(
                        enrollNumberStr,
                        BackupNumber,
                        Privilege,
                        EnableFlag,
                        enrollNameStr,
                        enrollDataBuffer,
                        CurPassword
                    );

                    enrollUsers.Add(user);
                    totalRecord++;

                    // Logs progress once per 100 records, e.g. at 100, 200, 300.
                    if (totalRecord % 100 == 0)
                    {
                        Console.WriteLine($"[ImportEnroll] Processed {totalRecord} records (StringID)...");
                    }
                }
            }
            else
            {
                // Mode Numeric ID
                Console.WriteLine("[ImportEnroll] MODE: Numeric ID");

                while (true)
                {
                    EnrollName = new string(' ', 256);

                    // Numeric mode reads the ID as a uint and formats it with ToString, e.g. 1234
                    // becomes "1234", so both modes give string EnrollNumbers to the builder.
                    vResultCode = FKAttendDLL.FK_USBGetOneEnrollData(
                        FKAttendDLL.nCommHandleIndex,
                        ref EnrollNumberRaw,
                        ref BackupNumber,
                        ref Privilege,
                        enrollDataBuffer,
                        ref CurPassword,
                        ref EnableFlag,
                        ref EnrollName
                    );

                    if (vResultCode != (int)FKAttendanceCommandReturn.RUN_SUCCESS)
                    {
                        Console.WriteLine($"[ImportEnroll] FK_USBGetOneEnrollData result code = {vResultCode}");

                        if (vResultCode == (int)FKAttendanceCommandReturn.DATAARRAY_END)
                        {
                            Console.WriteLine("[ImportEnroll] DataArray END (Numeric ID). Stop loop.");
                            vResultCode = (int)FKAttendanceCommandReturn.RUN_SUCCESS;
                            break;
                        }

                        string msg = FKAttendDLL.ReturnResultPrint(vResultCode);
                        Console.WriteLine($"[ImportEnroll] ERROR di FK_USBGetOneEnrollData. Code={vResultCode}, Msg='{msg}'");
                        return Problem(
                            $"Step 3B (USBGetOneEnrollData) gagal. Code={vResultCode}, Msg={msg}",
                            statusCode: 500
                        );
                    }

                    string enrollNumberStr = EnrollNumberRaw.ToString();
                    string enrollNameStr = EnrollName?.Trim() ?? string.Empty;

                    Console.WriteLine(
                        $"[ImportEnroll] Got record (NumericID): EnrollNumber='{enrollNumberStr}', Name='{enrollNameStr}', BackupNumber={BackupNumber}, Privilege={Privilege}, EnableFlag={EnableFlag}"
                    );

                    var user = BuildUsbEnrollUserFromBuffer(
                        enrollNumberStr,
                        BackupNumber,
                        Privilege,
                        EnableFlag,
                        enrollNameStr,
                        enrollDataBuffer,
                        CurPassword
                    );

                    enrollUsers.Add(user);
                    totalRecord++;

                    if (totalRecord % 100 == 0)
                    {
                        Console.WriteLine($"[ImportEnroll] Processed {totalRecord} records (NumericID)...");
                    }
                }
            }

            Console.WriteLine($"[ImportEnroll] LOOP SELESAI. vnResultCode akhir = {vResultCode}, TotalRecord = {totalRecord}");

            if (vResultCode != (int)FKAttendanceCommandReturn.RUN_SUCCESS)
            {
                string msg = FKAttendDLL.ReturnResultPrint(vResultCode);
                Console.WriteLine($"[ImportEnroll] ERROR setelah loop. Code={vResultCode}, Msg='{msg}'");
                return Problem(
                    $"Step 4 (akhir loop) gagal. Code={vResultCode}, Msg={msg}",
                    statusCode: 500
                );
            }

            Console.WriteLine($"[ImportEnroll] SUCCESS. Return {enrollUsers.Count} records.");
            Console.WriteLine("=== [ImportEnroll] END (SUCCESS) ===");

            // The list holds one entry per record the library returned, in read order. Entries are
            // not merged by EnrollNumber, so the same number can appear more than once with
            // different BackupNumber values.
            return Ok(GeneralResponse.Ok(enrollUsers));
        }
        catch (Exception ex)
        {
            // Any exception in the import is logged in full to the console and returned as a 500
            // with only its message.
            Console.WriteLine("=== [ImportEnroll] EXCEPTION TERJADI ===");
            Console.WriteLine(ex.ToString());

            return Problem(
                "Unexpected exception di import-enroll-from-file: " + ex.Message,
                statusCode: 500
            );
        }
    }

    // ------------------------------------------------------------
    // SET DATETIME
    // ------------------------------------------------------------
    [HttpPost("set-datetime")]
    public IActionResult SetDatetime([FromBody] SetDeviceTimeRequest req)
    {
        var comIdx = (HttpContext.Items["comIdx"] as int?) ?? 0;

        // The device is disabled before the clock change and re-enabled on both the failure path
        // and the success path.
        FKAttendDLL.FK_EnableDevice(comIdx, 0);
        int vnResultCode = FKAttendDLL.FK_SetDeviceTime(comIdx, req.DateTime);

        if (vnResultCode != (int)FKAttendanceCommandReturn.RUN_SUCCESS)
        {
            FKAttendDLL.FK_EnableDevice(comIdx, 1);
            return Problem(FKAttendDLL.ReturnResultPrint(vnResultCode));
        }

        FKAttendDLL.FK_EnableDevice(comIdx, 1);
        CONN.CloseNet(comIdx);

        // On success, GeneralResponse.Ok is returned with a null payload.
        return Ok(GeneralResponse.Ok(null));
    }
}
