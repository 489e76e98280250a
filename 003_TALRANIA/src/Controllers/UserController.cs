/*
 * Serves HTTP endpoints that read, create, change and delete user enrollment records on an
 * attendance device, using the adaptor index and address stored in the per-request
 * HttpContext.Items. Most actions read that pair, ask the compatibility service whether the device
 * takes string user IDs, do the device work through that service or the FK DLL, then close the
 * device connection and update the UserService cache for that address. Enrollment data sits in
 * numbered backup slots: 0–9 fingerprint, 10 password, 11 card, 12 face and 13–16 palm vein.
 * Create, update and delete patch the cached user entry, while credential updates drop the whole
 * cache for the address. GetAllUsb instead reads an exported USB file and groups its records per
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TALRANIA.Exceptions;
using TALRANIA.Models;
using TALRANIA.Services;
using TALRANIA.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace TALRANIA.Controllers
{
    [Route("api/v1/revo/users")]
    [ApiController]
    [Produces("application/json")]
    public class UserController : ControllerBase
    {
        /// <summary>
        /// A new instance is built in the constructor rather than injected; the actions use it only
        /// to close the device link when they finish.
        /// </summary>
        private readonly Connection CONN;
        /// <summary>
        /// Buffer size for one fingerprint slot, also used for every record read from the USB file
        /// in GetAllUsb.
        /// </summary>
        private const int FP_DATA_SIZE = 1680;
        /// <summary>
        /// Default size of the face biometric part, used as the split point when the data has no
        /// ENRLFACE header.
        /// </summary>
        private const int FACE_DATA_SIZE = 20080;
        /// <summary>
        /// Buffer size for slot 10 (password) and slot 11 (card) reads.
        /// </summary>
        private const int PWD_DATA_SIZE = 40;
        /// <summary>
        /// Buffer size for each palm vein slot (13–16) read in GetPalmData.
        /// </summary>
        private const int PALMVEIN_DATA_SIZE = 20080;
        private readonly UserService userService;
        /// <summary>
        /// Device calls that take a useStringId flag go through this service, so one call path
        /// serves devices with string or numeric user IDs.
        /// </summary>
        private readonly UserMachineCompatibilityService compatibilityService;
        private readonly ILogger<UserController> _logger;

        /// <summary>
        /// The services and logger come from dependency injection.
        /// </summary>
        public UserController(UserService userService, UserMachineCompatibilityService compatibilityService, ILogger<UserController> logger)
        {
            CONN = new Connection();
            this.userService = userService;
            this.compatibilityService = compatibilityService;
            _logger = logger;
        }

        /// <summary>
        /// Reads comIdx and address as a consistent pair from the SAME device,
        /// via the per-request Items dictionary.
        /// This prevents the race condition where two concurrent requests from different
        /// devices could cause one request to get comIdx from device A but address from device B.
        /// </summary>
        private (int adaptorIdx, string addr) GetSessionContext()
        {
            var ctx = this.HttpContext;
            // A missing or non-int comIdx becomes 0, and a missing address becomes an empty
            // string, so an action run without these Items still goes ahead against adaptor 0.
            int comIdx = (ctx.Items["comIdx"] as int?) ?? 0;
            string addr = ctx.Items["address"] as string ?? "";
            return (comIdx, addr);
        }

        /// <summary>
        /// Reads only the adaptor index; GetAllUsb uses it because it works on a file and needs no
        /// address.
        /// </summary>
        private int GetAdaptorIndex() => (HttpContext.Items["comIdx"] as int?) ?? 0;

        private bool IsStringIdSupported(int adaptorIdx, string addr)
        {
            // Each action calls this once and passes the result to every compatibility-service
            // call it makes, so all device calls in one request use the same ID form.
            return compatibilityService.IsStringIdSupported(adaptorIdx, addr, false);
        }

        /// <summary>
        /// Closes the device connection.
        /// </summary>
        private void CloseNet(int adaptorIdx)
        {
            CONN.CloseNet(adaptorIdx);
        }

        /// <summary>
        /// Map a non-success FK DLL return code to an HTTP 500 with a readable message.
        /// </summary>
        private IActionResult InternalErrorFromCode(int resultCode) =>
            Problem(FKAttendDLL.ReturnResultPrint(resultCode), statusCode: 500);

        /// <summary>
        /// Get privilege of the existing user to preserve during upsert.
        /// Returns 0 (employee) if user not found.
        /// </summary>
        private int GetPrivilegeOrZero(int adaptorIdx, string addr, string pin)
        {
            try
            {
                var existing = userService.GetUserByPin(adaptorIdx, addr, pin);
                // A null user, a null PrivilegeId, or a value of 0 or below all give 0. For
                // example, a stored PrivilegeId of 1 is returned as 1. Exceptions other than
                // NotFoundException reach the caller.
                return existing?.PrivilegeId is > 0 ? existing.PrivilegeId.Value : 0;
            }
            catch (NotFoundException)
            {
                return 0;
            }
        }

        [HttpGet]
        public IActionResult GetAll([FromQuery] GetAllUserRequest req)
        {
            var (adaptorIdx, addr) = GetSessionContext();
            // req.Refresh is passed through, and the service decides whether to read the device
            // again or use its cache. The result is wrapped in a UserList rather than a
            // GeneralResponse.
            var users = userService.All(adaptorIdx, addr, req.Refresh);
            var result = new UserList { Users = users };
            CloseNet(adaptorIdx);
            return Ok(result);
        }

        [HttpGet("{pin}")]
        public IActionResult GetUserByPin(string pin)
        {
            var (adaptorIdx, addr) = GetSessionContext();
            // NotFoundException becomes a 404 carrying its message, and any other exception
            // becomes a 500 through Problem. Each path closes the connection first.
            try
            {
                var user = userService.GetUserByPin(adaptorIdx, addr, pin);
                CloseNet(adaptorIdx);
                return Ok(GeneralResponse.Ok(user));
            }
            catch (NotFoundException e)
            {
                CloseNet(adaptorIdx);
                return NotFound(GeneralResponse.Fail(null, e.Message));
            }
            catch (Exception e)
            {
                CloseNet(adaptorIdx);
                return Problem(e.Message);
            }
        }

        /// <summary>
        /// The template starts with "/", so ASP.NET Core does not combine it with the controller's
        /// route prefix and the action is served at the root.
        /// </summary>
        [HttpGet("/all-usb")]
        public IActionResult GetAllUsb([FromServices] IConfiguration configuration)
        {
            int adaptorIdx = GetAdaptorIndex();
            List<UserWithBackups> users = new List<UserWithBackups>();
            // The path comes from the UsbFilePath configuration key, with a fixed fallback path.
            // If the file read fails, the action returns 404. If it succeeds,
            // FK_USBGetOneEnrollData_StringID is called repeatedly to walk the records.
            int returnCode = FKAttendDLL.FK_USBReadAllEnrollDataFromFile(adaptorIdx, configuration["UsbFilePath"] ?? @"C:\Users\ExampleUser\Downloads\plu001.dat");
            if (returnCode != FKAttendDLL.RUN_SUCCESS)
            {
                return NotFound();
            }

            // The DLL call overwrites these ref arguments on every pass; currentBackupNumber
            // starts at -1.
            int currentBackupNumber = -1;
            int privilege = 0;
            int password = 0;
            int enableFlag = 0;
            List<User> records = new List<User>();
            while (true)
            {
                // New space-padded strings of 32 and 256 characters and a new buffer on each pass
                // serve as output buffers, so each User keeps its own byte array.
                string enrollNumber = new String(' ', 32);
                string name = new String(' ', 256);
                byte[] tmpBackupData = new byte[FP_DATA_SIZE];
                returnCode = FKAttendDLL.FK_USBGetOneEnrollData_StringID(adaptorIdx, ref enrollNumber, ref currentBackupNumber, ref privilege, tmpBackupData, ref password, ref enableFlag, ref name);
                if (returnCode != FKAttendDLL.RUN_SUCCESS)
                {
                    // RUN_END marks the end of the records and leaves the loop. Any other failure
                    // code returns a 500 that includes the code.
                    if (returnCode == FKAttendDLL.RUN_END) break;
                    return Problem($"Failed to get next user. (code: {returnCode})");
                }

                // Maps the four known privilege values to display labels; any other value throws
                // NotImplementedException.
                string user_privilege = privilege switch
                {
                    (int)UserPrivilegeType.USER_DEFAULT => "Pengguna",
                    (int)UserPrivilegeType.USER_MANAGER => "Manager",
                    (int)UserPrivilegeType.USER_OPX => "Operator",
                    (int)UserPrivilegeType.USER_SUPERVISOR => "Supervisor",
                    _ => throw new NotImplementedException()
                };

                // Adds one User per record, so a user with a fingerprint and a card gives two
                // records with the same Id and different BackupNumber.
                records.Add(new User
                {
                    Id = enrollNumber,
                    Name = name,
                    PrivilegeId = privilege,
                    PrivilegeName = user_privilege,
                    BackupNumber = currentBackupNumber,
                    BackupData = tmpBackupData
                });
            }

            // Groups records by Id in first-seen order, and the dictionary stops an Id being
            // emitted twice. For example, records A/0, A/10, B/11 give A with [0, 10] and B with
            // [11].
            var existingUsers = new Dictionary<string, bool>();
            foreach (var u in records)
            {
                if (existingUsers.TryGetValue(u.Id ?? "", out var _))
                {
                    continue;
                }

                // The inner scan over all records makes grouping quadratic in the record count.
                List<int> backupNumbers = new List<int>();
                foreach (User v in records)
                {
                    if (v.Id == u.Id)
                    {
                        backupNumbers.Add(v.BackupNumber);
                    }
                }

                // Name, privilege and BackupData come from the first record seen for the Id, so
                // the data of later backups for that Id is not in the result.
                UserWithBackups uwb = new UserWithBackups
                {
                    Id = u.Id ?? "",
                    Name = u.Name,
                    PrivilegeId = u.PrivilegeId,
                    PrivilegeName = u.PrivilegeName,
                    BackupNumbers = backupNumbers.ToArray(),
                    BackupData = u.BackupData
                };

                users.Add(uwb);
                // A null Id is stored as an empty string, so all records with null Ids merge into
                // one entry.
                existingUsers.Add(u.Id ?? "", true);
            }

            UserList userList = new UserList { Users = users };
            CONN.CloseNet(adaptorIdx);
            return Ok(userList);
        }

        [HttpPost("add")]
        public IActionResult CreateEnrollData([FromBody] CreateUserRequest req)
        {
            var (adaptorIdx, addr) = GetSessionContext();
            // Privilege is 1 when IsAdmin is set, otherwise 0. The same value goes to
            // PutEnrollData, ModifyPrivilege and the cache.
            var admin = 0;
            var useStringId = IsStringIdSupported(adaptorIdx, addr);
            if (req.IsAdmin) admin = 1;

            // Auto-fix: if defaultDataId is 0 or missing and defaultData is empty, force Password 123456
            if (req.DefaultDataId == 0 && string.IsNullOrEmpty(req.DefaultData))
            {
                req.DefaultDataId = 10;
                req.DefaultData = "123456";
            }
            // Ensure Password data is formatted properly
            if (req.DefaultDataId == 10 && string.IsNullOrEmpty(req.DefaultData))
            {
                req.DefaultData = "123456";
            }

            int returnCode;
            // The slot number is DefaultDataId. Slot 10 encodes the text as a password and slot 11
            // as a card; any other slot decodes the text as base64, and an empty string gives an
            // empty array. For example, DefaultDataId 0 with base64 data writes fingerprint slot
            // 0.
            var backupNumber = req.DefaultDataId;
            byte[] tmpBackupData = req.DefaultDataId switch
            {
                11 => CardPwdReference.getCard(req.DefaultData!),
                10 => CardPwdReference.getPWD(req.DefaultData!),
                _ => Convert.FromBase64String(req.DefaultData ?? "")
            };

            returnCode = compatibilityService.PutEnrollData(adaptorIdx, useStringId, req.Pin, backupNumber, admin, tmpBackupData, 0);
            if (returnCode == (int)ReturnValue.RUN_SUCCESS)
            {
                // The order is: write the data, save the enroll data, then set the name and
                // privilege. A failure at any step returns 500 at once, and the steps already done
                // stay on the device.
                returnCode = FKAttendDLL.FK_SaveEnrollData(adaptorIdx);
                if (returnCode != (int)ReturnValue.RUN_SUCCESS) return InternalErrorFromCode(returnCode);
                returnCode = compatibilityService.SetUserName(adaptorIdx, useStringId, req.Pin, req.Name);
                if (returnCode != (int)ReturnValue.RUN_SUCCESS) return InternalErrorFromCode(returnCode);
                returnCode = compatibilityService.ModifyPrivilege(adaptorIdx, useStringId, req.Pin, backupNumber, admin);
                if (returnCode != (int)ReturnValue.RUN_SUCCESS) return InternalErrorFromCode(returnCode);
            }
            else
            {
                return InternalErrorFromCode(returnCode);
            }
            CloseNet(adaptorIdx);
            // The cache is updated only after every device step has succeeded, and the new entry
            // lists only the one backup number just written.
            userService.AddUserCache(addr, new UserWithBackups { Id = req.Pin, Name = req.Name, PrivilegeId = admin, BackupNumbers = new[] { backupNumber } });
            return Ok(GeneralResponse.Ok(null));
        }

        [HttpPatch("{pin}")]
        public IActionResult UpdateUser(string pin, [FromBody] UpdateUserRequest req)
        {
            var (adaptorIdx, addr) = GetSessionContext();
            var useStringId = IsStringIdSupported(adaptorIdx, addr);
            var admin = 0;
            if (req.IsAdmin) admin = 1;

            UserWithBackups existingUser;
            try
            {
                // The current user is needed for its backup numbers. A missing user returns
                // success with no device write.
                existingUser = userService.GetUserByPin(adaptorIdx, addr, pin);
            }
            catch (NotFoundException)
            {
                // User not found; treat as success without writing to device
                CloseNet(adaptorIdx);
                return Ok(GeneralResponse.Ok(null));
            }
            catch (Exception e)
            {
                CloseNet(adaptorIdx);
                return Problem(e.Message);
            }

            // ModifyPrivilege takes a backup number, so the privilege is written once per recorded
            // slot. A user with no backup numbers gets no privilege write, and the cached
            // PrivilegeId stays as it was.
            for (int i = 0; i < (existingUser.BackupNumbers?.Length ?? 0); i++)
            {
                var rc1 = compatibilityService.ModifyPrivilege(adaptorIdx, useStringId, pin, existingUser.BackupNumbers![i], admin);
                if (rc1 != (int)ReturnValue.RUN_SUCCESS) return Problem(FKAttendDLL.ReturnResultPrint(rc1));
                existingUser.PrivilegeId = admin;
            }

            // An empty Name leaves the device name and the cached name unchanged.
            if (req.Name != "")
            {
                var rc1 = compatibilityService.SetUserName(adaptorIdx, useStringId, pin, req.Name);
                if (rc1 != (int)ReturnValue.RUN_SUCCESS) return Problem(FKAttendDLL.ReturnResultPrint(rc1));
                existingUser.Name = req.Name;
            }

            CloseNet(adaptorIdx);
            // The cached entry is replaced only after all device writes have succeeded.
            userService.ModifyUserCache(addr, existingUser);
            return Ok(GeneralResponse.Ok(null));
        }

        [HttpDelete("{pin}")]
        public IActionResult DeleteEnroll(string pin)
        {
            var (adaptorIdx, addr) = GetSessionContext();
            var useStringId = IsStringIdSupported(adaptorIdx, addr);
            UserWithBackups user;
            try
            {
                // Deletion uses the backup numbers from the user lookup, so only slots known there
                // are removed.
                user = userService.GetUserByPin(adaptorIdx, addr, pin);
            }
            catch (NotFoundException)
            {
                // User not found; treat as success (nothing to delete)
                CloseNet(adaptorIdx);
                return Ok(GeneralResponse.Ok(null));
            }
            catch (Exception e)
            {
                CloseNet(adaptorIdx);
                return Problem(e.Message);
            }

            // Deletes each recorded slot in order. The first failure stops the loop and returns
            // 500, and slots deleted before it stay deleted.
            for (int i = 0; i < (user.BackupNumbers?.Length ?? 0); i++)
            {
                var rc1 = compatibilityService.DeleteEnrollData(adaptorIdx, useStringId, pin, user.BackupNumbers![i]);
                if (rc1 != (int)ReturnValue.RUN_SUCCESS)
                {
                    CloseNet(adaptorIdx);
                    return Problem(FKAttendDLL.ReturnResultPrint(rc1));
                }
            }

            CloseNet(adaptorIdx);
            // The user leaves the cache only once every slot delete has succeeded.
            userService.RemoveUserCache(addr, user);
            return Ok(GeneralResponse.Ok(null));
        }

        [HttpPut("update/password")]
        public IActionResult UpdatePasswordData([FromBody] UpdateUserPasswordRequest req)
        {
            var (adaptorIdx, addr) = GetSessionContext();
            var useStringId = IsStringIdSupported(adaptorIdx, addr);
            // Preserve admin/manager privilege from existing enroll record
            var privilege = GetPrivilegeOrZero(adaptorIdx, addr, req.Pin);
            // Encodes the plain text into slot-10 password data, the same encoding
            // CreateEnrollData uses for slot 10.
            var tmpBackupData = CardPwdReference.getPWD(req.Data);

            // Writing slot 10 with the privilege from GetPrivilegeOrZero keeps an existing admin
            // level instead of resetting it to 0.
            var returnCode = compatibilityService.PutEnrollData(adaptorIdx, useStringId, req.Pin, 10, privilege, tmpBackupData, 0);
            if (returnCode != (int)ReturnValue.RUN_SUCCESS)
            {
                return Problem(FKAttendDLL.ReturnResultPrint(returnCode));
            }

            // The whole cache for the address is dropped, because the cached backup numbers may no
            // longer match the device.
            userService.DeleteUserCache(addr);
            CloseNet(adaptorIdx);
            return Ok(GeneralResponse.Ok(null));
        }

        [HttpPut("update/fingerprint")]
        public IActionResult UpdateFingerprintData([FromBody] UpdateUserFingerprintRequest req)
        {
            var (adaptorIdx, addr) = GetSessionContext();
            var useStringId = IsStringIdSupported(adaptorIdx, addr);
            var privilege = GetPrivilegeOrZero(adaptorIdx, addr, req.Pin);
            var length = req.Data.Length;
            // At most ten entries are used, and entry i goes to fingerprint slot i, so Data[0]
            // fills slot 0 and entries past index 9 are ignored.
            if (length > 10)
            {
                length = 10;
            }

            for (int i = 0; i < length; i++)
            {
                // A non-base64 entry makes FromBase64String throw. A write failure returns 500,
                // and the slots written before it stay on the device.
                var returnCode = compatibilityService.PutEnrollData(adaptorIdx, useStringId, req.Pin, i, privilege, Convert.FromBase64String(req.Data[i]), 0);
                if (returnCode != (int)ReturnValue.RUN_SUCCESS)
                {
                    return Problem(FKAttendDLL.ReturnResultPrint(returnCode));
                }
            }

            userService.DeleteUserCache(addr);
            CloseNet(adaptorIdx);
            return Ok(GeneralResponse.Ok(null));
        }

        [HttpPut("update/face")]
        public IActionResult UpdateFaceData([FromBody] UpdateUserFaceRequest req)
        {
            // An empty string returns success before any session value is read or any device call
            // is made.
            if (req.Data == "")
            {
                return Ok(GeneralResponse.Ok(null));
            }

            var (adaptorIdx, addr) = GetSessionContext();
            var useStringId = IsStringIdSupported(adaptorIdx, addr);
            var rawData = Convert.FromBase64String(req.Data);

            // Determine split point: the ENRLFACE header in the request holds the
            // template size, not necessarily FACE_DATA_SIZE. Only the biometric
            // portion is sent to PutEnrollData; everything after it is sent as the
            // photo file.
            int splitSize = FACE_DATA_SIZE;
            // The header needs at least 16 bytes because the template size is read as a uint from
            // bytes 12–15. The biometric part is 80 bytes plus that size. For example, a declared
            // size of 20000 gives a split at 20080, the same as FACE_DATA_SIZE, and 30000 gives
            // 30080.
            if (rawData.Length >= 16
                && System.Text.Encoding.ASCII.GetString(rawData, 0, 8) == "ENRLFACE")
            {
                uint declaredTemplateSize = BitConverter.ToUInt32(rawData, 12);
                // Adding in long keeps 80 plus a large uint from overflowing, and the clamp to
                // int.MaxValue then fails the length check below.
                long declaredBioSize = 80L + declaredTemplateSize;
                splitSize = declaredBioSize > int.MaxValue ? int.MaxValue : (int)declaredBioSize;
                _logger.LogInformation(
                    "[UpdateFaceData] ENRLFACE header: declaredTemplateSize={Declared}, biometricSize={BioSize} (default FACE_DATA_SIZE={Default})",
                    declaredTemplateSize, splitSize, FACE_DATA_SIZE);
            }

            // Data shorter than the biometric part is rejected with a 500 before anything is
            // written.
            if (rawData.Length < splitSize)
            {
                CloseNet(adaptorIdx);
                return Problem(
                    $"Format data tidak valid: {rawData.Length} bytes, perlu minimal {splitSize} bytes.");
            }

            // Bytes before the split go to face slot 12 and the rest are the photo. Input exactly
            // splitSize long has no photo, so the photo write is skipped.
            var facialBytes = rawData.Take(splitSize).ToArray();
            var photoBytes = rawData.Skip(splitSize).ToArray();

            var privilege = GetPrivilegeOrZero(adaptorIdx, addr, req.Pin);

            // 1. Write biometric template
            var templateResult = compatibilityService.PutEnrollData(adaptorIdx, useStringId, req.Pin, 12, privilege, facialBytes, 0);
            _logger.LogInformation("[UpdateFaceData] PutEnrollData {Size} bytes result={Code} ({Msg})", facialBytes.Length, templateResult, FKAttendDLL.ReturnResultPrint(templateResult));
            if (templateResult != (int)ReturnValue.RUN_SUCCESS)
            {
                _logger.LogWarning("[UpdateFaceData] GAGAL pin={Pin}, code={Code}",
                    req.Pin, templateResult);
                CloseNet(adaptorIdx);
                return Problem(
                    $"Gagal menulis data face ke device (code {templateResult}: {FKAttendDLL.ReturnResultPrint(templateResult)}).");
            }

            // Saves the template before the photo is written.
            FKAttendDLL.FK_SaveEnrollData(adaptorIdx);

            // 2. Write photo (result is ignored)
            if (photoBytes.Length > 0)
                compatibilityService.SetEnrollPhoto(adaptorIdx, useStringId, req.Pin, photoBytes, photoBytes.Length);

            userService.DeleteUserCache(addr);
            CloseNet(adaptorIdx);
            return Ok(GeneralResponse.Ok(null));
        }

        [HttpPut("update/card")]
        public IActionResult UpdateCard([FromBody] UpdateUserCardRequest req)
        {
            if (req.Data == "")
            {
                return Ok(GeneralResponse.Ok(null));
            }

            var (adaptorIdx, addr) = GetSessionContext();
            var useStringId = IsStringIdSupported(adaptorIdx, addr);
            var privilege = GetPrivilegeOrZero(adaptorIdx, addr, req.Pin);
            var tmpBackupData = CardPwdReference.getCard(req.Data);

            var returnCode = compatibilityService.PutEnrollData(adaptorIdx, useStringId, req.Pin, 11, privilege, tmpBackupData, 0);
            if (returnCode != (int)ReturnValue.RUN_SUCCESS)
            {
                return Problem(FKAttendDLL.ReturnResultPrint(returnCode));
            }

            userService.DeleteUserCache(addr);
            CloseNet(adaptorIdx);
            return Ok(GeneralResponse.Ok(null));
        }

        [HttpPut("update/vein")]
        public IActionResult UpdateVeinData([FromBody] UpdateUserVeinRequest req)
        {
            var (adaptorIdx, addr) = GetSessionContext();

            _logger.LogInformation("[UpdateVeinData] START pin={Pin}, addr={Addr}, slots={SlotCount}",
                req.Pin, addr, req.Data?.Length ?? 0);

            // A null or empty array returns success without any device write.
            if (req.Data == null || req.Data.Length == 0)
            {
                _logger.LogInformation("[UpdateVeinData] SKIP pin={Pin} — data kosong", req.Pin);
                return Ok(GeneralResponse.Ok(null));
            }

            var useStringId = IsStringIdSupported(adaptorIdx, addr);
            var privilege = GetPrivilegeOrZero(adaptorIdx, addr, req.Pin);

            _logger.LogInformation("[UpdateVeinData] pin={Pin}, useStringId={UseStringId}, privilege={Privilege}",
                req.Pin, useStringId, privilege);

            // Up to four entries map to slots 13–16, so Data[0] goes to slot 13 and Data[3] to
            // slot 16.
            var length = Math.Min(req.Data.Length, 4);
            var successCount = 0;
            for (int i = 0; i < length; i++)
            {
                // Empty entries are skipped and not counted. For entries [valid, empty, valid],
                // slots 13 and 15 are written and successCount is 2.
                if (string.IsNullOrEmpty(req.Data[i]))
                {
                    _logger.LogInformation("[UpdateVeinData] slot={Slot} SKIP — data[{Index}] kosong", 13 + i, i);
                    continue;
                }

                byte[] veinBytes;
                try
                {
                    // Invalid base64 returns 500 naming the entry index. Slots written before that
                    // entry stay on the device, unsaved by FK_SaveEnrollData.
                    veinBytes = Convert.FromBase64String(req.Data[i]);
                }
                catch (FormatException fe)
                {
                    _logger.LogWarning("[UpdateVeinData] slot index={Index} GAGAL decode base64: {Msg}", i, fe.Message);
                    CloseNet(adaptorIdx);
                    return Problem($"Data vein slot {i} bukan base64 valid: {fe.Message}");
                }

                var slot = 13 + i;
                _logger.LogInformation("[UpdateVeinData] slot={Slot} PutEnrollData {Size} bytes...", slot, veinBytes.Length);

                var returnCode = compatibilityService.PutEnrollData(adaptorIdx, useStringId, req.Pin,
                    slot, privilege, veinBytes, 0);

                _logger.LogInformation("[UpdateVeinData] slot={Slot} PutEnrollData result={Code} ({Msg})",
                    slot, returnCode, FKAttendDLL.ReturnResultPrint(returnCode));

                if (returnCode != (int)ReturnValue.RUN_SUCCESS)
                {
                    _logger.LogWarning("[UpdateVeinData] GAGAL pin={Pin}, slot={Slot}, code={Code}",
                        req.Pin, slot, returnCode);
                    CloseNet(adaptorIdx);
                    return Problem(FKAttendDLL.ReturnResultPrint(returnCode));
                }

                successCount++;
            }

            _logger.LogInformation("[UpdateVeinData] PutEnrollData selesai, {Count} slot berhasil. Memanggil FK_SaveEnrollData...", successCount);
            // Saves once after all slots, even when every entry was skipped and successCount is 0.
            // A failing save returns 500 after the slot writes have already been sent.
            var saveCode = FKAttendDLL.FK_SaveEnrollData(adaptorIdx);
            _logger.LogInformation("[UpdateVeinData] FK_SaveEnrollData result={Code} ({Msg})", saveCode, FKAttendDLL.ReturnResultPrint(saveCode));
            if (saveCode != (int)ReturnValue.RUN_SUCCESS)
            {
                _logger.LogWarning("[UpdateVeinData] FK_SaveEnrollData GAGAL pin={Pin}, code={Code}", req.Pin, saveCode);
                CloseNet(adaptorIdx);
                return Problem(FKAttendDLL.ReturnResultPrint(saveCode));
            }

            _logger.LogInformation("[UpdateVeinData] SELESAI pin={Pin}, {Count} slot tersimpan", req.Pin, successCount);
            // Dropping the cache makes the next read fetch fresh backup numbers that include the
            // new vein slots.
            userService.DeleteUserCache(addr);
            CloseNet(adaptorIdx);
            return Ok(GeneralResponse.Ok(null));
        }

        [HttpGet("{pin}/fingerprint")]
        public IActionResult GetEnrollData(string pin)
        {
            var (adaptorIdx, addr) = GetSessionContext();
            var useStringId = IsStringIdSupported(adaptorIdx, addr);
            var backupLength = 0;
            var backupNumber = 0;
            // Always ten entries, one per fingerprint slot 0–9; slots that were not read stay null
            // in the response.
            var backups = new object[10];
            for (int i = 0; i < 10; i++)
            {
                var backupData = new byte[FP_DATA_SIZE];
                Array.Clear(backupData, 0, backupData.Length);
                // backupNumber is shared across passes. Each successful read copies its current
                // value into that slot's object. Return codes other than RUN_SUCCESS leave the
                // entry null.
                var returnCode = compatibilityService.GetEnrollData(adaptorIdx, useStringId, pin, i, ref backupNumber, backupData, ref backupLength);
                switch (returnCode)
                {
                    case (int)ReturnValue.RUN_FAIL:
                        break;
                    case (int)ReturnValue.RUN_SUCCESS:
                        // The whole FP_DATA_SIZE buffer is returned; backupLength does not trim
                        // it.
                        backups[i] = new { data = backupData, backupNumber };
                        break;
                }
            }

            CloseNet(adaptorIdx);
            return Ok(GeneralResponse.Ok(backups));
        }

        [HttpGet("{pin}/face")]
        public IActionResult GetFaceData(string pin)
        {
            var (adaptorIdx, addr) = GetSessionContext();
            var useStringId = IsStringIdSupported(adaptorIdx, addr);
            var backupLength = 0;
            var backupNumber = 0;
            object data = new { };

            // A fixed 100000-byte buffer receives slot 12, large enough for a template plus header
            // of that size.
            var buffer = new byte[100000];
            var returnCode = compatibilityService.GetEnrollData(adaptorIdx, useStringId, pin, 12, ref backupNumber, buffer, ref backupLength);

            // If the device returned an ENRLFACE header, use its declared size so we can
            // split the biometric template from any appended photo data.
            int bioSize = FACE_DATA_SIZE;
            // The buffer is always 100000 bytes, so the length test always passes and only the
            // header contents decide. bioSize is clamped to the buffer length; for example, a
            // declared size of 20000 gives 20080.
            if (returnCode == (int)ReturnValue.RUN_SUCCESS && buffer.Length >= 16
                && System.Text.Encoding.ASCII.GetString(buffer, 0, 8) == "ENRLFACE")
            {
                uint declaredTemplateSize = BitConverter.ToUInt32(buffer, 12);
                long declaredBioSize = 80L + declaredTemplateSize;
                bioSize = declaredBioSize > buffer.Length ? buffer.Length : (int)declaredBioSize;
                _logger.LogInformation(
                    "[GetFaceData] ENRLFACE header: declaredTemplateSize={Declared}, actualBioSize={Actual} (default FACE_DATA_SIZE={Default})",
                    declaredTemplateSize, bioSize, FACE_DATA_SIZE);
            }

            // Also query the device photo file
            var photoBuffer = Array.Empty<byte>();
            int photoSize = 0;
            // The photo is requested even when the template read failed, so either part can be
            // returned alone.
            var photoResult = compatibilityService.GetEnrollPhoto(adaptorIdx, useStringId, pin, ref photoBuffer, ref photoSize);

            // The response is an empty array only when both the template read and the photo read
            // returned nothing.
            if (returnCode != (int)ReturnValue.RUN_SUCCESS && photoSize == 0)
            {
                // no template and no photo — nothing to return
                data = new { data = Array.Empty<byte>(), backupNumber };
            }
            else
            {
                // Combine: [face template bytes] + [photo bytes] in one response
                var combined = new byte[bioSize + photoSize];
                // Without a template, the first bioSize bytes stay zero and the photo still starts
                // at bioSize. For example, a 5000-byte photo alone gives 25080 bytes, with 20080
                // leading zeros.
                if (returnCode == (int)ReturnValue.RUN_SUCCESS)
                    Array.Copy(buffer, 0, combined, 0, bioSize);
                if (photoSize > 0)
                    Array.Copy(photoBuffer, 0, combined, bioSize, photoSize);
                data = new { data = combined, backupNumber };
            }

            CloseNet(adaptorIdx);
            return Ok(GeneralResponse.Ok(data));
        }

        [HttpGet("{pin}/password")]
        public IActionResult GetPasswordData(string pin)
        {
            var (adaptorIdx, addr) = GetSessionContext();
            var useStringId = IsStringIdSupported(adaptorIdx, addr);
            var backupLength = 0;
            var backupNumber = 0;
            object data = new { };

            var backupData = new byte[PWD_DATA_SIZE];
            Array.Clear(backupData, 0, backupData.Length);
            // Reads slot 10. A success returns the decoded string, and any other code leaves data
            // as an empty object.
            var returnCode = compatibilityService.GetEnrollData(adaptorIdx, useStringId, pin, 10, ref backupNumber, backupData, ref backupLength);
            switch (returnCode)
            {
                case (int)ReturnValue.RUN_FAIL:
                    break;
                case (int)ReturnValue.RUN_SUCCESS:
                    data = new { data = CardPwdReference.GetCardOrPwdWithStr(backupData), backupNumber };
                    break;
            }

            CloseNet(adaptorIdx);
            return Ok(GeneralResponse.Ok(data));
        }

        [HttpGet("{pin}/palm")]
        public IActionResult GetPalmData(string pin)
        {
            var (adaptorIdx, addr) = GetSessionContext();
            var useStringId = IsStringIdSupported(adaptorIdx, addr);

            // Diagnostic: query device status 204
            int palmStatus = 0;
            // The status value is only logged and does not change the response.
            int statusRes = FKAttendDLL.FK_GetDeviceStatus(adaptorIdx, 204, ref palmStatus);
            _logger.LogInformation("[GetPalmData] FK_GetDeviceStatus(204) result={Code}, value={Value}", statusRes, palmStatus);

            // Uses the same slots UpdateVeinData writes, so backups[i] holds slot 13 + i, and
            // slots that were not read stay null.
            var palmSlots = new[] { 13, 14, 15, 16 };
            var backups = new object[palmSlots.Length];
            for (int i = 0; i < palmSlots.Length; i++)
            {
                // The length, number and buffer are reset on each pass, so one slot's result never
                // carries into the next.
                var backupLength = 0;
                var backupNumber = 0;
                var backupData = new byte[PALMVEIN_DATA_SIZE];
                Array.Clear(backupData, 0, backupData.Length);
                var returnCode = compatibilityService.GetEnrollData(adaptorIdx, useStringId, pin, palmSlots[i], ref backupNumber, backupData, ref backupLength);
                _logger.LogInformation("[GetPalmData] slot={Slot} result={Code} ({Msg})", palmSlots[i], returnCode, FKAttendDLL.ReturnResultPrint(returnCode));
                if (returnCode == (int)ReturnValue.RUN_SUCCESS)
                    backups[i] = new { data = backupData, backupNumber };
            }

            CloseNet(adaptorIdx);
            return Ok(GeneralResponse.Ok(backups));
        }

        [HttpGet("{pin}/card")]
        public IActionResult GetCardData(string pin)
        {
            var (adaptorIdx, addr) = GetSessionContext();
            var useStringId = IsStringIdSupported(adaptorIdx, addr);
            var backupLength = 0;
            var backupNumber = 0;
            object data = new { };

            var backupData = new byte[PWD_DATA_SIZE];
            Array.Clear(backupData, 0, backupData.Length);
            // Reads card slot 11 and decodes it the same way as the password read; a failed read
            // returns an empty object.
            var returnCode = compatibilityService.GetEnrollData(adaptorIdx, useStringId, pin, 11, ref backupNumber, backupData, ref backupLength);
            switch (returnCode)
            {
                case (int)ReturnValue.RUN_FAIL:
                    break;
                case (int)ReturnValue.RUN_SUCCESS:
                    data = new { data = CardPwdReference.GetCardOrPwdWithStr(backupData), backupNumber };
                    break;
            }

            CloseNet(adaptorIdx);
            return Ok(GeneralResponse.Ok(data));
        }
    }
}
