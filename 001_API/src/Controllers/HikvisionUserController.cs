/*
 * Forwards user management and event log requests to a Hikvision device's ISAPI access control
 * endpoints over HTTP, using the caller's credentials. Each action builds a JSON body with
 * System.Text.Json, sends it through a short-lived WebClient, and either reshapes the device's
 * answer or returns it as it came. The get-all action pages through the device's user search, add,
 * update and delete write user records, and get-logs queries access events. Any exception,
 * including a non-success HTTP status raised by WebClient, becomes a 500 whose text includes the
 * exception message.
 */
using API.Models;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;

namespace API.Controllers;

[Route("api/v1/hikvision/users")]
[ApiController]
[Produces("application/json")]
public class HikvisionUserController : ControllerBase
{
    [HttpPost("get-all")]
    public IActionResult GetAllEnrollData([FromBody] HikvisionDevice req)
    {
        try
        {
            // This is returned with a single UserList entry whose NetAddress keeps its default
            // value.
            var responseUserLists = new List<UserList>();
            var responseUsers = new List<UserWithBackups>();

            using (WebClient webClient = new WebClient())
            {
                string url = $"http://{req.Ip}/ISAPI/AccessControl/UserInfo/Search?format=json";

                webClient.Credentials = new NetworkCredential(req.Username, req.Password);

                OriginalUserInfoResponse? searchResponse;
                // Pages through the users: each request starts at the number already collected and
                // asks for up to 1000. Paging continues while the device reports "MORE", so if it
                // does so after full pages, 2300 users take requests at positions 0, 1000 and
                // 2000.
                do
                {
                    // No naming policy is set, so property names are written exactly as declared
                    // and must match the device's search condition fields.
                    var requestBody = new
                    {
                        UserInfoSearchCond = new
                        {
                            EmployeeNoList = " ",
                            maxResults = 1000,
                            searchResultPosition = responseUsers.Count,
                        }
                    };

                    string json = JsonSerializer.Serialize(requestBody);

                    webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                    string responseString = webClient.UploadString(url, "POST", json);

                    // Deserialization is case-sensitive by default, so property names must match
                    // the device's JSON; a null result or a missing UserInfo list adds no users.
                    searchResponse = JsonSerializer.Deserialize<OriginalUserInfoResponse>(responseString);


                    foreach (var userInfo in searchResponse?.UserInfoSearch?.UserInfo ?? [])
                    {
                        // LocalUIRight true maps to Manager, and false or missing maps to User.
                        string privilegeName = userInfo.LocalUIRight == true ? "Manager" : "User";

                        UserWithBackups userWithBackups = new UserWithBackups
                        {
                            Id = userInfo.EmployeeNo,
                            Name = userInfo.Name,
                            PrivilageName = privilegeName
                        };
                        responseUsers.Add(userWithBackups);
                    }
                } while (searchResponse?.UserInfoSearch?.ResponseStatusStrg == "MORE");
            }

            UserList userList = new UserList
            {
                Users = responseUsers
            };

            responseUserLists.Add(userList);

            return Ok(responseUserLists);
        }
        catch (Exception e)
        {
            // Errors answer with plain text rather than a GeneralResponse.
            return StatusCode(500, "Internal Server Error: " + e.Message);
        }
    }

    [HttpPost("add")]
    public IActionResult AddEnrollData([FromBody] CreateUserRequest req)
    {
        try
        {
            string host = req.NetAddress.Ip();

            using (WebClient webClient = new WebClient())
            {
                string url = $"http://{host}/ISAPI/AccessControl/UserInfo/Record?format=json";

                webClient.Credentials = new NetworkCredential(req.Username, req.Password);

                // Every new user is a normal user without local UI rights, enabled for a fixed
                // validity window parsed from constant strings and marked as device-local time.
                var requestBody = new HikvisionAddUser
                {
                    UserInfo = new UserInfo
                    {
                        EmployeeNo = req.userId,
                        Name = req.Name,
                        UserType = "normal",
                        LocalUIRight = false,
                        Valid = new Valid()
                        {
                            Enable = true,
                            BeginTime = DateTime.Parse("2023-12-27T00:00:00"),
                            EndTime = DateTime.Parse("2033-12-26T23:59:59"),
                            TimeType = "local"
                        }
                    }
                };

                string json = JsonSerializer.Serialize(requestBody);

                webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The device's reply is not read, so success means only that no exception was
                // thrown.
                webClient.UploadString(url, "POST", json);
            }

            return Ok("Successfully added user");
        }
        catch (Exception e)
        {
            return StatusCode(500, "Internal Server Error: " + e.Message);
        }
    }

    [HttpPut("update")]
    public IActionResult UpdateEnrollData([FromBody] HikvisionUpdateUser req)
    {
        try
        {
            using (WebClient webClient = new WebClient())
            {
                string url = $"http://{req.Devices.Ip}/ISAPI/AccessControl/UserInfo/Modify?format=json";
                webClient.Credentials = new NetworkCredential(req.Devices.Username, req.Devices.Password);

                var requestBody = new HikvisionAddUser
                {
                    UserInfo = req.UserInfo

                };

                // Null properties are omitted, so only the UserInfo fields the caller set reach
                // the device and the unset Devices property is left out.
                var options = new JsonSerializerOptions
                {
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                };

                string json = JsonSerializer.Serialize(requestBody, options);

                webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                string responseString = webClient.UploadString(url, "PUT", json);

                // The device's JSON reply goes back unchanged as the response body.
                var responseObject = JsonDocument.Parse(responseString).RootElement;

                return Ok(responseObject);

            }
        }
        catch (Exception e)
        {
            return StatusCode(500, $"Internal Server Error: {e.Message} {req}");
        }

    }

    [HttpPut("delete")]
    public IActionResult DeleteEnrollData([FromBody] HikvisionDeleteUser req)
    {
        try
        {
            using (WebClient webClient = new WebClient())
            {
                string url = $"http://{req.Devices.Ip}/ISAPI/AccessControl/UserInfo/Delete?format=json";
                webClient.Credentials = new NetworkCredential(req.Devices.Username, req.Devices.Password);

                // A fresh object carries only the delete condition, so the device address and
                // credentials in req are not copied into the body.
                var requestBody = new HikvisionDeleteUser
                {
                    UserInfoDelCond = new UserInfoDelCond
                    {
                        EmployeeNoList = req.UserInfoDelCond.EmployeeNoList,
                    }

                };

                string json = JsonSerializer.Serialize(requestBody);

                webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The reply is ignored, and the success text is returned whenever the PUT does not
                // throw.
                webClient.UploadString(url, "PUT", json);
            }

            return Ok("Successfully delete user");

        }
        catch (Exception e)
        {
            return StatusCode(500, "Internal Server Error: " + e.Message);
        }

    }

    [HttpPost("get-logs")]
    public IActionResult GetLogData([FromBody] HikvisionLogUser req)
    {
        try
        {
            using (WebClient webClient = new WebClient())
            {
                string url = $"http://{req.Devices.Ip}/ISAPI/AccessControl/AcsEvent?format=json";
                webClient.Credentials = new NetworkCredential(req.Devices.Username, req.Devices.Password);

                // Wraps only the event condition, so the body has a single AcsEventCond member.
                var requestBody = new
                {
                    AcsEventCond = req.AcsEventCond
                };

                string json = JsonSerializer.Serialize(requestBody);

                webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                string responseString = webClient.UploadString(url, "POST", json);

                var responseObject = JsonDocument.Parse(responseString).RootElement;

                return Ok(responseObject);

            }
        }
        catch (Exception e)
        {
            return StatusCode(500, "Internal Server Error: " + e.Message);
        }

    }
}
