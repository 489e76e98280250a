/*
 * Exposes endpoints that reach attendance devices in two ways: native FKAttendDLL calls over a
 * numeric connection handle, and plain HTTP requests to Hikvision and Dahua devices. The verify
 * and attendance-logs endpoints open a handle, use it and close it through the shared Connection
 * before returning, while connect only hands the handle back. The HTTP endpoints send the caller's
 * credentials and parse the device's XML or key=value text. They wrap the result in
 * GeneralResponse and turn any exception into a 400 that carries its message.
 */
using API.Models;
using API.Utils;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using System.Text;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json;


namespace API.Controllers;

[Route("api/v1/devices")]
[ApiController]
[Produces("application/json")]
public class DeviceController : ControllerBase
{
    /// <summary>
    /// Opens and closes native connections for verify and attendance-logs; a new one is made with
    /// each controller instance.
    /// </summary>
    private readonly Connection CONN;
    public DeviceController()
    {
        CONN = new Connection();
    }

    /// <summary>
    /// Keeps only the value part of each key=value line, trimmed, and joins the values with a comma
    /// and space. For example "a=1\r\nb=2" gives "1, 2", and text with no '=' gives an empty
    /// string.
    /// </summary>
    private string ParsePlainTextResponse(string plainText)
    {
        Regex regex = new Regex(@"(?<key>[^=]+)=(?<value>[^\n]+)");
        var matches = regex.Matches(plainText);

        var values = matches.Select(match => match.Groups["value"].Value.Trim());
        string result = string.Join(", ", values);

        return result;
    }

    [HttpPost("connect")]
    public IActionResult Connect([FromBody] ConnectRequest req)
    {
        // A handle of 1 or more counts as success and is returned without being closed here.
        int nCommHandleIndex = FKAttendDLL.FK_ConnectNet(1, req.ip, req.port, 5000, 0, 0, 1261);

        return Ok(new GeneralResponse()
        {
            Success = nCommHandleIndex >= 1,
            Data = new ConnectResponse
            {
                AdaptorIndex = nCommHandleIndex
            }
        });
    }

    [HttpGet("hikvision/connect")]
    public IActionResult ConnectHikvision([FromQuery] LoginDevice req)
    {
        try
        {
            // The download throws on a failed login or an unreachable host, which ends in the 400
            // branch.
            string url = $"http://{req.Ip}/ISAPI/System/deviceInfo";
            using (WebClient webClient = new WebClient())
            {
                webClient.Credentials = new NetworkCredential(req.Username, req.Password);
                byte[] responseBytes = webClient.DownloadData(url);
                string responseString = Encoding.UTF8.GetString(responseBytes);
                XDocument xmlDoc = XDocument.Parse(responseString);

                // Every element lookup must carry this namespace; an unqualified name matches
                // nothing, and the fields come back null.
                XNamespace ns = "http://www.isapi.org/ver20/XMLSchema";

                Hikvision deviceInfo = new Hikvision
                {
                    product_code = xmlDoc.Element(ns + "DeviceInfo")?.Element(ns + "model")?.Value,
                    serial_number = xmlDoc.Element(ns + "DeviceInfo")?.Element(ns + "serialNumber")?.Value,
                };

                return Ok(new GeneralResponse()
                {
                    Success = true,
                    Data = deviceInfo
                });
            }
        }
        catch (Exception ex)
        {
            return BadRequest(new GeneralResponse()
            {
                Success = false,
                Message = ex.Message
            });
        }
    }

    [HttpGet("dahua/connect")]
    public IActionResult ConnectDahua([FromQuery] LoginDevice req)
    {
        try
        {
            string url = $"http://{req.Ip}";
            using WebClient webClient = new WebClient();

            webClient.Credentials = new NetworkCredential(req.Username, req.Password);
            // These are two separate requests with the same credentials, and each answer is
            // key=value text reduced by ParsePlainTextResponse.
            byte[] deviceTypeBytes = webClient.DownloadData(url + "/cgi-bin/magicBox.cgi?action=getDeviceType");
            byte[] serialNoBytes = webClient.DownloadData(url + "/cgi-bin/magicBox.cgi?action=getSerialNo");

            string parsedSerialNo = ParsePlainTextResponse(Encoding.UTF8.GetString(serialNoBytes));
            string parsedDeviceType = ParsePlainTextResponse(Encoding.UTF8.GetString(deviceTypeBytes));
            Dahua deviceInfo = new Dahua
            {
                serial_number = parsedSerialNo,
                product_code = parsedDeviceType,
            };

            return Ok(new GeneralResponse()
            {
                Success = true,
                Data = deviceInfo
            });
        }
        catch (Exception ex)
        {
            return BadRequest(new GeneralResponse()
            {
                Success = false,
                Message = ex.Message
            });
        }
    }


    [HttpPost("verify")]
    public IActionResult GetDeviceInfo([FromBody] ConnectRequest requestData)
    {
        // This stays an empty Device, still returned with 200, when the first FK_EnableDevice call
        // fails.
        Device device = new Device();
        string serial_number = "";
        string backup_number = "";
        string product_code = "";

        int nCommHandleIndex = FKAttendDLL.FK_ConnectNet(1, requestData.ip, requestData.port, 5000, 0, 0, 1261);

        // FK_EnableDevice is called with 0 before the product data is read and with 1 afterwards;
        // the reads happen only when the first call succeeds.
        long iResultCode = FKAttendDLL.FK_EnableDevice(nCommHandleIndex, 0);
        if (iResultCode == FKAttendDLL.RUN_SUCCESS)
        {
            // Indexes 1, 2 and 3 fill the serial, backup and product code. A failed read leaves
            // that string empty, because FuncGetProductData returns before assigning.
            FuncGetProductData(nCommHandleIndex, 1, ref serial_number);
            FuncGetProductData(nCommHandleIndex, 2, ref backup_number);
            FuncGetProductData(nCommHandleIndex, 3, ref product_code);

            iResultCode = FKAttendDLL.FK_EnableDevice(nCommHandleIndex, 1);

            device = new Device
            {
                serial_number = serial_number,
                backup_number = backup_number,
                product_code = product_code,
                ip = requestData.ip,
                port = requestData.port,
            };

        }
        CONN.CloseNet(nCommHandleIndex);
        return Ok(device);
    }

    [HttpGet("attendance-logs")]
    public IActionResult GetLogs([FromQuery] NetAddress req)
    {
        // Every return below closes this handle first.
        int nCommHandleIndex = CONN.Net(req);

        // Loads the log records on the device so the loop can read them one at a time; a failure
        // here returns a problem response with the printed result code.
        int iResultCode = FKAttendDLL.FK_LoadGeneralLogData(nCommHandleIndex, 0);

        if (iResultCode != FKAttendDLL.RUN_SUCCESS)
        {
            CONN.CloseNet(nCommHandleIndex);
            return Problem(FKAttendDLL.ReturnResultPrint(iResultCode));
        }

        string strBuffer = "";
        int idwVerifyMode = 0;
        int idwInOutMode = 0;
        int idwWorkCode = 0;
        DateTime clock_time = DateTime.MinValue;
        List<UserLogs> UserLogs = new List<UserLogs>();
        while (true)
        {
            // Refills the ref buffer with 32 spaces before each read, so the native call always
            // gets a buffer of that length and no text from the previous record remains.
            strBuffer = new string(' ', 32);

            // RUN_SUCCESS adds a record, RUN_END stops the loop and any other code aborts with a
            // problem response.
            iResultCode = FKAttendDLL.FK_GetGeneralLogData_StringID_Workcode(nCommHandleIndex, ref strBuffer, ref idwVerifyMode, ref idwInOutMode, ref clock_time, ref idwWorkCode);
            if (iResultCode == FKAttendDLL.RUN_SUCCESS)
            {
                // The ID is trimmed of buffer padding and then parsed: "  42  " gives 42, while a
                // non-numeric ID such as "A7" gives null.
                UserLogs.Add(new UserLogs
                {
                    Id = int.TryParse(strBuffer.Trim(), out int id) ? id : null,
                    Verify = FKAttendDLL.GetStringVerifyMode(idwVerifyMode),
                    InOut = GeneralUtils.GetIOmodeToString(idwInOutMode),
                    Datetime = clock_time,
                });
            }
            else if (iResultCode == FKAttendDLL.RUN_END)
            {
                break;
            }
            else
            {
                CONN.CloseNet(nCommHandleIndex);
                return Problem(FKAttendDLL.ReturnResultPrint(iResultCode));
            }
        }

        CONN.CloseNet(nCommHandleIndex);

        return Ok(GeneralResponse.Ok(UserLogs));
    }

    /// <summary>
    /// Reads one product data item into a 256-space buffer. On success the padding is trimmed into
    /// astrItem; otherwise astrItem is left untouched and the result code is returned.
    /// </summary>
    private long FuncGetProductData(int nCommHandleIndex, int anIndex, ref string astrItem)
    {
        long lResult;
        string strTemp;

        strTemp = new string(' ', 256);
        lResult = FKAttendDLL.FK_GetProductData(nCommHandleIndex, anIndex, ref strTemp);
        if (lResult != FKAttendDLL.RUN_SUCCESS)
        {
            return lResult;
        }

        astrItem = strTemp.Trim();
        return lResult;
    }
}
