/*
 * Integration tests of 003_TALRANIA's device routes and error handling, run through
 * WebApplicationFactory on the in-memory FK terminals. api.Terminal chooses a terminal through
 * four X-Dorrilix headers, while api.CreateClient sends none. The import and CORS tests use
 * CreateClient, which shows those routes need no terminal. The class shares the api collection
 * fixture with UserTests, so both use one hosted app and one set of terminals, in turn.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace TALRANIA.Tests;

[Collection("api")]
public class DeviceTests(Api api)
{
    private const string Import = "api/v1/devices/import-enroll-from-file";

    /// <summary>
    /// Joins the named properties with spaces. JsonElement's ToString gives a string's bare text
    /// and a number's raw digits, so mixed fields compare as one line.
    /// </summary>
    private static string Fields(JsonElement item, params string[] names) =>
        string.Join(" ", names.Select(n => item.GetProperty(n)));

    [Fact]
    public async Task Verify_AnswersTheTerminalInfo()
    {
        var device = await (await api.Terminal(5007).PostAsync("api/v1/devices/verify", null)).Content.ReadFromJsonAsync<JsonElement>();
        // No test here or in UserTests writes to port 5007, so these seeded values stay fixed.
        Assert.Equal("T5007 B5007 NUMERIC 1", Fields(device, "serial_number", "backup_number", "product_code", "numbers_of_manager"));
    }

    /// <summary>
    /// An empty password header and a wrong password are both refused with 401. A port with no
    /// terminal ends in 500.
    /// </summary>
    [Theory]
    [InlineData(5005, "", HttpStatusCode.Unauthorized)]
    [InlineData(5005, "7", HttpStatusCode.Unauthorized)]
    [InlineData(5999, "0", HttpStatusCode.InternalServerError)]
    public async Task Connection_MissingHeaderWrongPasswordOrNoTerminal_IsRefused(int port, string password, HttpStatusCode expected) =>
        Assert.Equal(expected, (await api.Terminal(port, password).GetAsync("api/v1/revo/users")).StatusCode);

    [Fact]
    public async Task Cors_PreflightForTheDeviceHeadersIsAllowed()
    {
        var preflight = new HttpRequestMessage(HttpMethod.Options, "api/v1/revo/users");
        preflight.Headers.Add("Origin", "http://example.test");
        preflight.Headers.Add("Access-Control-Request-Method", "GET");
        preflight.Headers.Add("Access-Control-Request-Headers", "x-dorrilix-ip,x-dorrilix-password");
        var response = await api.CreateClient().SendAsync(preflight);
        // The preflight is answered with 204 and echoes the requested headers back as one
        // comma-joined value.
        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        Assert.Equal(["x-dorrilix-ip,x-dorrilix-password"], response.Headers.GetValues("Access-Control-Allow-Headers"));
    }

    [Fact]
    public async Task UnhandledError_IsAnsweredAsJson500()
    {
        // A password that is not a number is not treated as a wrong password (401). It ends as an
        // unhandled error: 500 with ErrorDetails in its PascalCase form.
        var response = await api.Terminal(5005, "not-a-number").GetAsync("api/v1/revo/users");
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("""{"StatusCode":500,"Message":"Internal Server Error."}""", await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// The raw values split byte by byte, as FKAttendDLL.GetIoModeAndDoorMode does. 65536 is in/out
    /// mode 1 (In). 67840 is 0x010900: in/out mode 1 and door mode 9, FK_OPENDOOR (Open door).
    /// 131072 is in/out mode 2 (Out). Port 5007 holds no logs and must answer an empty list, not an
    /// error.
    /// </summary>
    [Theory]
    [InlineData(5005, "1 FP ( In ) 65536 0|EMP-07 CARD ( Open door )&( In ) 67840 12")]
    [InlineData(5006, "101 FACE ( Out ) 131072 0")]
    [InlineData(5007, "")]
    public async Task AttendanceLogs_AreListedPerTerminal(int port, string expected)
    {
        var logs = (await api.Terminal(port).GetFromJsonAsync<JsonElement>("api/v1/devices/attendance-logs")).GetProperty("data");
        Assert.Equal(expected, string.Join("|", logs.EnumerateArray().Select(l => Fields(l, "pin", "verify", "in_out", "in_out_raw", "work_code"))));
    }

    [Fact]
    public async Task SetDatetime_Succeeds()
    {
        // The dateTime is sent without an offset.
        var response = await api.Terminal(5005).PostAsJsonAsync("api/v1/devices/set-datetime", new { dateTime = "2026-12-14T09:30:00" });
        Assert.True((await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("success").GetBoolean());
    }

    [Fact]
    public async Task ImportEnrollFromFile_ReadsATextIdExportWithoutAConnection()
    {
        // No terminal headers are sent, so the import reads the file alone.
        var response = await api.CreateClient().PostAsJsonAsync(Import, new { FilePath = Path.Combine(AppContext.BaseDirectory, "usb-export.json") });
        var records = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data");
        // Records come in file order: a password record first, then a fingerprint checked by the
        // start of its base64, then a card under a text ID.
        Assert.Equal("1 10 1234", Fields(records[0], "enrollNumber", "backupNumber", "pwd"));
        Assert.StartsWith("AQIDBAUGBwgJCgsMDQ4PEA", records[1].GetProperty("fp").GetString());
        Assert.Equal("EMP-07 Citra 0012345678", Fields(records[2], "enrollNumber", "enrollName", "card"));
    }

    [Fact]
    public async Task ImportEnrollFromFile_ReadsANumericIdExport()
    {
        var path = Path.GetTempFileName();
        // A stringIdWidth of 0 makes this a numeric-ID export. The data of the record at backup
        // number 10 must come back as the pwd 1234.
        File.WriteAllText(path, """{"stringIdWidth":0,"records":[{"id":"42","backupNumber":10,"name":"Nu","data":"MTIzNAA="}]}""");
        var response = await api.CreateClient().PostAsJsonAsync(Import, new { FilePath = path });
        var record = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data")[0];
        Assert.Equal("42 Nu 1234", Fields(record, "enrollNumber", "enrollName", "pwd"));
    }

    [Theory]
    [InlineData("", HttpStatusCode.BadRequest)]
    [InlineData("no-such-export.json", HttpStatusCode.BadRequest)]
    [InlineData("test-terminals.json", HttpStatusCode.InternalServerError)]
    public async Task ImportEnrollFromFile_RefusesAnEmptyMissingOrUnreadableFile(string file, HttpStatusCode expected)
    {
        // An empty path and a missing file are refused with 400. A file that exists but is not an
        // export ends in 500.
        var path = file == "" ? "" : Path.Combine(AppContext.BaseDirectory, file);
        Assert.Equal(expected, (await api.CreateClient().PostAsJsonAsync(Import, new { FilePath = path })).StatusCode);
    }

    [Fact]
    public async Task Swagger_DocumentsTheFourDeviceHeaders()
    {
        var doc = await api.CreateClient().GetStringAsync("swagger/v1/swagger.json");
        // Each of the four device headers must appear in the document, quoted, with its
        // X-Dorrilix- prefix.
        Assert.All(new[] { "IP", "Port", "Machine-Number", "Password" }, h => Assert.Contains($"\"X-Dorrilix-{h}\"", doc));
    }

    [Fact]
    public void RealandSetTimeRequest_BindsTheReadmeExample()
    {
        // The example leaves out Port and Password, so they bind to their defaults, 0 and null.
        var request = JsonSerializer.Deserialize<lanneza.RealandSetTimeRequest>("""{"Ip":"127.0.0.1","DateTime":"2026-12-14T09:30:00"}""")!;
        Assert.Equal((0, "127.0.0.1", null, new DateTime(2026, 12, 14, 9, 30, 0)), (request.Port, request.Ip, request.Password, request.DateTime));
    }
}
