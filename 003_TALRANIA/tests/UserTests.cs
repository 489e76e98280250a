/*
 * Integration tests of 003_TALRANIA's user routes on the in-memory FK terminals: port 5005 takes
 * text IDs and 5006 takes numeric ones. Each test writes through the API or straight through
 * FKAttendDLL. It then checks the result with a listing that bypasses the API's per-address cache,
 * so it sees what the terminal holds. Writes stay on the terminals for the rest of the run, and
 * the tests use distinct pins.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;
using TALRANIA.Services;

namespace TALRANIA.Tests;

[Collection("api")]
public class UserTests(Api api)
{
    private const string Users = "api/v1/revo/users";

    /// <summary>The user as the terminal holds it now: "name privilege [backup numbers]", or null.</summary>
    private static async Task<string?> Reread(HttpClient c, string pin) =>
        (await c.GetFromJsonAsync<JsonElement>(Users + "?refresh=true")).GetProperty("users").EnumerateArray()
            .Where(u => u.GetProperty("id").GetString() == pin)
            .Select(u => $"{u.GetProperty("name")} {u.GetProperty("privilegeId")} {u.GetProperty("backupNumbers").GetRawText()}")
            .SingleOrDefault();

    /// <summary>
    /// Reads GET {Users}/{path} and answers its data property. Used for single-user and biometric
    /// reads.
    /// </summary>
    private static async Task<JsonElement> Data(HttpClient c, string path) =>
        (await c.GetFromJsonAsync<JsonElement>($"{Users}/{path}")).GetProperty("data");

    [Fact]
    public async Task List_IsCachedPerAddressUntilRefresh()
    {
        var c = api.Terminal(5006);
        // This first list fills the API's cache for this terminal's address.
        await c.GetAsync(Users);
        int handle = FKAttendDLL.FK_ConnectNet(1, "127.0.0.1", 5006, 5000, 0, 0, 1261);
        // User 777 is written around the API, through a handle the test opens itself, as a
        // password record at backup number 10.
        FKAttendDLL.FK_PutEnrollData(handle, 777, 10, 0, CardPwdReference.getPWD("1"), 0);
        FKAttendDLL.FK_DisConnect(handle);
        // The plain list still comes from the cache, so 777 is missing from it.
        Assert.DoesNotContain("\"777\"", await c.GetStringAsync(Users));
        // With refresh, 777 appears with an empty name (hence the leading space), privilege 0 and
        // backup number 10.
        Assert.Equal(" 0 [10]", await Reread(c, "777"));
    }

    [Fact]
    public async Task GetByPin_AnswersOneEntryPerIdOr404()
    {
        var c = api.Terminal(5005);
        var user = await Data(c, "1");
        // Pin 1 has two records on the terminal but is answered as one entry carrying both backup
        // numbers.
        Assert.Equal("Ayu Manager [10,0]", $"{user.GetProperty("name")} {user.GetProperty("privilegeName")} {user.GetProperty("backupNumbers").GetRawText()}");
        // An unknown pin is answered with 404.
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync(Users + "/nobody")).StatusCode);
    }

    [Fact]
    public async Task Add_WritesDefaultDataNameAndAdmin_AndKeepsTheListWhole()
    {
        var c = api.Terminal(5005);
        // ADD-1 already has the password "1" before the add. The read-back below shows the add
        // replaced it with 123456.
        await c.PutAsJsonAsync(Users + "/update/password", new { pin = "ADD-1", data = "1" });
        // is_admin gives privilege 1. With no default data, the user gets only backup number 10.
        await c.PostAsJsonAsync(Users + "/add", new { pin = "ADD-1", name = "Nia", is_admin = true });
        // default_data_id chooses the backup number the default data is written under: here 3, not
        // 10.
        await c.PostAsJsonAsync(Users + "/add", new { pin = "ADD-2", name = "Bo", default_data_id = 3, default_data = "AQID" });
        // After the adds, the plain list must still hold the earlier user EMP-07, not only the new
        // ones.
        Assert.Contains("\"EMP-07\"", await c.GetStringAsync(Users));
        Assert.Equal("123456", (await Data(c, "ADD-1/password")).GetProperty("data").GetString());
        Assert.Equal("Nia 1 [10]", await Reread(c, "ADD-1"));
        Assert.Equal("Bo 0 [3]", await Reread(c, "ADD-2"));
    }

    [Fact]
    public async Task NumericIdTerminal_TakesOnlyNumericPins()
    {
        var c = api.Terminal(5006);
        // A text pin on a numeric-ID terminal is refused with 500, whether by add, by a password
        // write or by a fingerprint write.
        var refused = await c.PostAsJsonAsync(Users + "/add", new { pin = "N-1", name = "Bad", default_data_id = 11, default_data = "77001" });
        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, (await c.PutAsJsonAsync(Users + "/update/password", new { pin = "N-1", data = "1" })).StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, (await c.PutAsJsonAsync(Users + "/update/fingerprint", new { pin = "N-1", data = new[] { "AQID" } })).StatusCode);
        // A numeric pin is accepted, and its backup number 11 data reads back through the card
        // route.
        await c.PostAsJsonAsync(Users + "/add", new { pin = "300", name = "Nur", default_data_id = 11, default_data = "77001" });
        Assert.Equal("77001", (await Data(c, "300/card")).GetProperty("data").GetString());
    }

    [Fact]
    public void StringIdSupport_AFailedQueryIsNotCached()
    {
        // A fresh cache, so nothing carries over from the hosted app.
        var service = new UserMachineCompatibilityService(new MemoryCache(new MemoryCacheOptions()));
        // Handles start at 1, so handle 0 is never issued. This query fails and answers false.
        Assert.False(service.IsStringIdSupported(0, "127.0.0.1:5005"));
        int handle = FKAttendDLL.FK_ConnectNet(1, "127.0.0.1", 5005, 5000, 0, 0, 1261);
        // The same address then answers true, which shows the failed answer was not cached under
        // that address.
        Assert.True(service.IsStringIdSupported(handle, "127.0.0.1:5005"));
        FKAttendDLL.FK_DisConnect(handle);
    }

    [Fact]
    public async Task Patch_RenamesAndSetsAdmin_AndAnUnknownPinIsDone()
    {
        var c = api.Terminal(5005);
        await c.PostAsJsonAsync(Users + "/add", new { pin = "REN-1", name = "Old" });
        // The name and the admin flag change in one patch.
        await c.PatchAsJsonAsync(Users + "/REN-1", new { name = "New", is_admin = true });
        Assert.Equal("New 1 [10]", await Reread(c, "REN-1"));
        // Patching an unknown pin is answered with 200, not 404.
        Assert.Equal(HttpStatusCode.OK, (await c.PatchAsJsonAsync(Users + "/nobody", new { name = "X" })).StatusCode);
    }

    [Fact]
    public async Task Delete_RemovesEveryBackupNumber_EvenOnesWrittenAfterTheListWasCached()
    {
        var c = api.Terminal(5005);
        await c.PostAsJsonAsync(Users + "/add", new { pin = "DEL-1", name = "Gone" });
        // Caches the list while DEL-1 has only its backup 10 record.
        await c.GetAsync(Users);
        // Backup 0 is added after the list was cached. Reread confirms the delete finds this
        // record on the terminal as well.
        await c.PutAsJsonAsync(Users + "/update/fingerprint", new { pin = "DEL-1", data = new[] { "AQID" } });
        await c.DeleteAsync(Users + "/DEL-1");
        // No record of DEL-1 is left.
        Assert.Null(await Reread(c, "DEL-1"));
        // Deleting an unknown pin is answered with 200.
        Assert.Equal(HttpStatusCode.OK, (await c.DeleteAsync(Users + "/nobody")).StatusCode);
    }

    [Theory]
    [InlineData("password", "2468")]
    [InlineData("card", "0099887766")]
    public async Task PasswordAndCard_AreWrittenAndReadBack(string kind, string value)
    {
        var c = api.Terminal(5005);
        // The same pin takes both kinds, and each is read back through its own route.
        await c.PutAsJsonAsync($"{Users}/update/{kind}", new { pin = "BIO-1", data = value });
        Assert.Equal(value, (await Data(c, $"BIO-1/{kind}")).GetProperty("data").GetString());
    }

    [Fact]
    public async Task Fingerprints_UpToTenAreWrittenAndReadBack()
    {
        var c = api.Terminal(5005);
        // Eleven one-byte templates holding the values 1 to 11.
        var prints = Enumerable.Range(1, 11).Select(i => Convert.ToBase64String(new[] { (byte)i })).ToArray();
        await c.PutAsJsonAsync(Users + "/update/fingerprint", new { pin = "FP-1", data = prints });
        // The tenth stored template holds 10, so the first ten are kept in order and the eleventh
        // is dropped.
        Assert.Equal(10, (await Data(c, "FP-1/fingerprint"))[9].GetProperty("data").GetBytesFromBase64()[0]);
        // They sit at backup numbers 0 to 9. The empty name gives the leading space.
        Assert.Equal(" 0 [0,1,2,3,4,5,6,7,8,9]", await Reread(c, "FP-1"));
    }

    [Fact]
    public async Task Face_TemplateAndPhotoAreWrittenAndReadBackTogether()
    {
        var c = api.Terminal(5006);
        // The payload is 20080 + 3 bytes, with its first and last bytes marked, so a read-back
        // that loses or moves either end fails the equality.
        var face = new byte[20080 + 3];
        face[0] = 7;
        face[^1] = 9;
        await c.PutAsJsonAsync(Users + "/update/face", new { pin = "400", data = Convert.ToBase64String(face) });
        Assert.Equal(face, (await Data(c, "400/face")).GetProperty("data").GetBytesFromBase64());
        // A short payload is refused with 500.
        var tooShort = await c.PutAsJsonAsync(Users + "/update/face", new { pin = "400", data = "AQID" });
        Assert.Equal(HttpStatusCode.InternalServerError, tooShort.StatusCode);
    }

    [Fact]
    public async Task PalmVein_UpToFourAreWrittenAndReadBack()
    {
        var c = api.Terminal(5005);
        // Five templates are sent; four are kept, at backup numbers 13 to 16.
        await c.PutAsJsonAsync(Users + "/update/vein", new { pin = "PV-1", data = new[] { "AQ==", "Ag==", "Aw==", "BA==", "BQ==" } });
        // Writes go to the vein route, but the fourth stored template is read back through the
        // palm route.
        Assert.Equal(4, (await Data(c, "PV-1/palm"))[3].GetProperty("data").GetBytesFromBase64()[0]);
        Assert.Equal(" 0 [13,14,15,16]", await Reread(c, "PV-1"));
        // Text that is not base64 ends in 500.
        var notBase64 = await c.PutAsJsonAsync(Users + "/update/vein", new { pin = "PV-1", data = new[] { "not base64!" } });
        Assert.Equal(HttpStatusCode.InternalServerError, notBase64.StatusCode);
    }

    [Fact]
    public async Task AllUsb_ReadsTheConfiguredPath()
    {
        var c = api.Terminal(5005);
        // This route sits outside api/v1 and answers 404 while no file exists at the configured
        // path.
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync("/all-usb")).StatusCode);
        // File.Copy fails if the file is already there, so the finally block below deletes it for
        // the next run.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "usb-export.json"), Api.UsbFilePath);
        try
        {
            var users = (await c.GetFromJsonAsync<JsonElement>("/all-usb")).GetProperty("users");
            // Records of one id are grouped: id 1 carries its backup 10 and 0 records, and EMP-07
            // carries its 11.
            Assert.Equal("1 [10,0]|EMP-07 [11]", string.Join("|", users.EnumerateArray().Select(u => $"{u.GetProperty("id")} {u.GetProperty("backupNumbers").GetRawText()}")));
        }
        finally
        {
            File.Delete(Api.UsbFilePath);
        }
    }
}
