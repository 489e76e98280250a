/*
 * Exposes POST endpoints that pass card-record operations through to an access-control device's
 * CGI interface over plain HTTP. Each action builds a query URL from its request body and sends a
 * GET through its own WebClient, using the credentials from the body. It returns the device's raw
 * text reply with status 200. No state is shared between calls. Any exception, including
 * connection or HTTP errors from the device, becomes a 500 carrying the exception message. Every
 * query value except the host goes through Escape.
 */
using System;
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Newtonsoft.Json.Linq;
using API.Models;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace API.Controllers
{
    [ApiController]
    [Route("api/v1/dahua/users")]
    public class DahuaUserController : ControllerBase
    {
        /// <summary>
        /// Ambil data user Dahua
        /// </summary>
        /// <returns>The enroll data.</returns>
        /// <param name="req">Post json.</param>
        [HttpPost("get-all")]
        public IActionResult GetAllEnrollData([FromBody] DahuaDevice req)
        {
            try
            {   
                string uri = "http://" + req.Ip + "/cgi-bin/recordFinder.cgi?action=doSeekFind&name=AccessControlCard";
                

                using (WebClient client = new WebClient())
                    {
                         client.Credentials = new NetworkCredential(req.Username, req.Password);
                         client.Headers[HttpRequestHeader.ContentType] = "application/json";
                         // DownloadString throws a WebException when the device answers with a
                         // non-success status, such as 401 for wrong credentials, so the catch
                         // below reports it as a 500.
                         var response = client.DownloadString(uri);
                         return Ok(response);
                    }
                 }
            catch (Exception ex)
            {
                return StatusCode(500, "Internal Server Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Menambah user
        /// </summary>
        /// <returns>The enroll data.</returns>
        /// <param name="req">Post json.</param>
        [HttpPost("add")]
        public IActionResult AddEnrollData([FromBody] CreateUserRequest req)
        {
            try
            {   
                // The upper bound is exclusive, so the card number always falls in 10000 to 99999
                // and always has five digits. It is generated here rather than taken from the
                // request.
                int cardNo = RandomNumberGenerator.GetInt32(10000, 100000);
                string ip = req.NetAddress.Ip();
                // CardStatus is fixed at 0. Each caller-supplied value is escaped so that reserved
                // characters stay inside their own parameter; for example, "A & B" is sent as
                // "A%20%26%20B" instead of starting a new parameter.
                string requestURL = $"http://{ip}/cgi-bin/recordUpdater.cgi?action=insert&name=AccessControlCard&CardName={Escape(req.Name)}&CardNo={cardNo}&CardStatus=0&UserID={Escape(req.userId)}&Password={Escape(req.DefaultPassword)}";
                 using (WebClient client = new WebClient())
                 {
                     client.Credentials = new NetworkCredential(req.Username, req.Password);
                     client.Headers[HttpRequestHeader.ContentType] = "application/json";
                     var response = client.DownloadString(requestURL);
                     return Ok(response);
                 }
            }
            catch (Exception ex)
            {
                return StatusCode(500, "Internal Server Error: " + ex.Message);
            }
        }


        /// <summary>
        /// Update user dahua.
        /// </summary>
        /// <returns>The enroll data.</returns>
        /// <param name="pin">Pin.</param>
        /// <param name="req">Post json.</param>
        [HttpPost("update")]
        public IActionResult UpdateUser(string pin, [FromBody] UpdateUserRequest req)
        {
            try
            {   
                string ip = req.NetAddress.Ip();
                // pin has no binding attribute, so it comes from the query string while the rest
                // comes from the body. It is sent as RecNo, the device record to change, and the
                // card number is left untouched.
                string requestURL = $"http://{ip}/cgi-bin/recordUpdater.cgi?action=update&name=AccessControlCard&RecNo={Escape(pin)}&CardName={Escape(req.Name)}&CardStatus=0&Password={Escape(req.DefaultPassword)}";
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(req.Username, req.Password);
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    var response = client.DownloadString(requestURL);
                    return Ok(response);
                }
            }
            catch (Exception ex)
            {
                return StatusCode(500, "Internal Server Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Menghapus user
        /// </summary>
        /// <returns>The enroll data.</returns>
        /// <param name="req">Post json.</param>
        [HttpPost("delete")]
        public IActionResult DeleteEnrollData([FromBody] DahuaDeleteUser req)
        {
            try
            {   
                string ip = req.Devices.Ip;
                // Recno names the single device record to remove.
                string requestURL = $"http://{ip}/cgi-bin/recordUpdater.cgi?action=remove&name=AccessControlCard&RecNo={Escape(req.Recno)}";
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(req.Devices.Username, req.Devices.Password);
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    var response = client.DownloadString(requestURL);
                    return Ok(response);
                }
            }
            catch (Exception ex)
            {
                return StatusCode(500, "Internal Server Error: " + ex.Message);
            }
        }


        /// <summary>
        /// Ambil data log Dahua
        /// </summary>
        /// <returns>The log data.</returns>
        /// <param name="req">Post json.</param>
        [HttpPost("get-logs")]
        public IActionResult GetLogData([FromBody] DahuaLogUser req)
        {
            try
            {   
                string ip = req.Devices.Ip;
                // StartTime is forwarded as given, only escaped; for example, the colons in
                // "12:30:00" become %3A.
                string requestURL = $"http://{ip}/cgi-bin/recordFinder.cgi?action=find&name=AccessControlCardRec&StartTime={Escape(req.StartTime)}";

                using (WebClient client = new WebClient())
                    {
                         client.Credentials = new NetworkCredential(req.Devices.Username, req.Devices.Password);
                         client.Headers[HttpRequestHeader.ContentType] = "application/json";
                         var response = client.DownloadString(requestURL);
                         return Ok(response);
                    }
                 }
            catch (Exception ex)
            {
                return StatusCode(500, "Internal Server Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Turns any value into a URL-safe query component. A null becomes an empty string, so the
        /// parameter is still sent, just with an empty value. Non-string values go through ToString
        /// first, so the int 42 becomes "42".
        /// </summary>
        private static string Escape(object value)
        {
            return Uri.EscapeDataString(value?.ToString() ?? string.Empty);
        }
    }
}
