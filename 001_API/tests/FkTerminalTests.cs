/*
 * Integration tests of 001_API's FK-terminal side. Most calls go through the hosted API to the
 * in-memory FKAttendDLL terminals; some go straight to FKAttendDLL or to UserService, using a
 * handle the test opens itself. The test and the hosted API draw handles from one shared counter,
 * and one check relies on this. The class is in the terminals collection, so it shares that
 * fixture and does not run in parallel with the collection's other tests.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using API.Exceptions;
using API.Models;
using API.Services;
using API.Utils;

namespace API.Tests;

[Collection("terminals")]
public class FkTerminalTests(Terminals terminals)
{
    [Fact]
    public async Task Connect_AnswersAHandle_OrAFailure()
    {
        var response = await terminals.Client().PostAsJsonAsync("api/v1/devices/connect", new { ip = "127.0.0.1", port = 5005 });
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        // Handles start at 1, so any successful connect answers an adaptor_index of at least 1.
        Assert.True(body.GetProperty("data").GetProperty("adaptor_index").GetInt32() >= 1);
        // No terminal listens on port 5999. The failure comes back in the body as success false.
        var refused = await terminals.Client().PostAsJsonAsync("api/v1/devices/connect", new { ip = "127.0.0.1", port = 5999 });
        Assert.False((await refused.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("success").GetBoolean());
    }

    [Fact]
    public async Task Verify_AnswersTheProductDataOfThatTerminal_AndClosesItsConnection()
    {
        // Opening and closing a connection reads the handle counter first, so the API's own
        // connection for this verify request is the next handle, before + 1.
        int before = FKAttendDLL.FK_ConnectNet(1, "127.0.0.1", 5007, 5000, 0, 0, 1261);
        FKAttendDLL.FK_DisConnect(before);
        var response = await terminals.Client().PostAsJsonAsync("api/v1/devices/verify", new { ip = "127.0.0.1", port = 5007 });
        var device = (await response.Content.ReadFromJsonAsync<Device>())!;
        Assert.Equal(("T5007", "B5007", "NUMERIC"), (device.serial_number, device.backup_number, device.product_code));
        // That handle no longer answers, which shows the verify endpoint disconnected after
        // reading the product data.
        Assert.NotEqual(FKAttendDLL.RUN_SUCCESS, FKAttendDLL.FK_EnableDevice(before + 1, 1));
    }

    [Fact]
    public async Task AttendanceLogs_ListTheLogsAtThatAddress()
    {
        var body = await terminals.Client().GetFromJsonAsync<JsonElement>("api/v1/devices/attendance-logs?address=127.0.0.1:5005");
        var logs = body.GetProperty("data").EnumerateArray().Select(l => $"{l.GetProperty("id")} {l.GetProperty("verify")} {l.GetProperty("inOut")}");
        // The second log is expected with an empty id. Each entry is compared as its id, its
        // verify text and its in/out text.
        Assert.Equal(["1 FP ( In )", " CARD ( Open door )&( In )"], logs);
    }

    [Fact]
    public void UserService_FindsASeededPin_AndNotAnUnknownOne()
    {
        int handle = FKAttendDLL.FK_ConnectNet(1, "127.0.0.1", 5005, 5000, 0, 0, 1261);
        var user = UserService.GetUserByPin(handle, "1");
        Assert.Equal(("1", "Ayu", "Manager"), (user.Id, user.Name, user.PrivilageName));
        // Both backup numbers of pin 1 are expected in this order, not sorted.
        Assert.Equal([10, 0], user.BackupNumbers);
        // An unknown pin makes GetUserByPin throw NotFoundException, while IsUserExists answers
        // false for it. IsUserExists also finds a text ID.
        Assert.Throws<NotFoundException>(() => UserService.GetUserByPin(handle, "404"));
        Assert.True(UserService.IsUserExists(handle, "EMP-07"));
        Assert.False(UserService.IsUserExists(handle, "404"));
    }

    [Fact]
    public void RemoveNullOrEmptyProperties_NullsTheEmptyFields()
    {
        var info = UserInfoUtils.RemoveNullOrEmptyProperties(new UserInfo { EmployeeNo = "5", Name = "", UserType = "normal" });
        // Only the empty Name becomes null; the filled fields keep their values.
        Assert.Equal(("5", null, "normal"), (info.EmployeeNo, info.Name, info.UserType));
    }

    [Fact]
    public async Task UnhandledError_IsAnsweredAsJson500()
    {
        // An address with no port must come back as 500 with exactly ErrorDetails' serialized
        // form.
        var response = await terminals.Client().GetAsync("api/v1/devices/attendance-logs?address=no-port");
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("""{"StatusCode":500,"Message":"Internal Server Error."}""", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Cors_PreflightAllowsAJsonPostFromAnotherOrigin()
    {
        var preflight = new HttpRequestMessage(HttpMethod.Options, "api/v1/devices/verify");
        preflight.Headers.Add("Origin", "http://example.test");
        preflight.Headers.Add("Access-Control-Request-Method", "POST");
        preflight.Headers.Add("Access-Control-Request-Headers", "content-type");
        var response = await terminals.Client().SendAsync(preflight);
        // The preflight asks for content-type, and the answer must allow exactly that header, so a
        // page on another origin can post JSON.
        Assert.Equal(["content-type"], response.Headers.GetValues("Access-Control-Allow-Headers"));
    }

    [Fact]
    public async Task Swagger_IsServedInDevelopment()
    {
        var client = terminals.Client();
        // WebApplicationFactory hosts the app in the Development environment unless told
        // otherwise. The document must list the Hikvision get-all route, and the UI page must be
        // served.
        Assert.Contains("\"/api/v1/hikvision/users/get-all\"", await client.GetStringAsync("swagger/v1/swagger.json"));
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("swagger/index.html")).StatusCode);
    }
}
