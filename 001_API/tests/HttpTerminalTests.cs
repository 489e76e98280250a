/*
 * Integration tests of 001_API's HTTP-terminal routes. The Hikvision tests call the hosted API,
 * which talks to the HTTP terminal on port 80; one test also writes to that terminal's ISAPI
 * directly. The Dahua tests cover connect, card records, logs and Token.Dahua. Both classes join
 * the terminals collection, so they share one started terminal and run one after another. User and
 * card data a test writes stays on the terminal for later tests.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using API.Models;
using API.Utils;

namespace API.Tests;

[Collection("terminals")]
public class HikvisionTests(Terminals terminals)
{
    private const string Users = "api/v1/hikvision/users";
    /// <summary>
    /// The terminal and its login as a flat object, the shape that get-all takes. The add route
    /// takes net_address, Username and Password instead.
    /// </summary>
    private static readonly object Device = new { Ip = "127.0.0.2", Username = Terminals.User, Password = Terminals.Password };

    /// <summary>
    /// Lists the users of the first device list in the get-all answer. Each user becomes "id name
    /// privilege", joined by |, so a whole list is compared in one assert.
    /// </summary>
    private async Task<string> ListedUsers(HttpClient client)
    {
        var lists = await (await client.PostAsJsonAsync(Users + "/get-all", Device)).Content.ReadFromJsonAsync<JsonElement>();
        return string.Join("|", lists[0].GetProperty("users").EnumerateArray().Select(u => $"{u.GetProperty("id")} {u.GetProperty("name")} {u.GetProperty("privilageName")}"));
    }

    [Fact]
    public async Task Connect_AnswersModelAndSerial_OrTheFailure()
    {
        var client = terminals.Client();
        var body = await client.GetFromJsonAsync<JsonElement>($"api/v1/devices/hikvision/connect?Ip=127.0.0.2&Username=admin&Password={Terminals.Password}");
        Assert.Equal("ACT-200 ACT2002026120001", $"{body.GetProperty("data").GetProperty("product_code")} {body.GetProperty("data").GetProperty("serial_number")}");
        // A wrong password is answered with 400 here, unlike get-all, where it ends in 500.
        var refused = await client.GetAsync("api/v1/devices/hikvision/connect?Ip=127.0.0.2&Username=admin&Password=wrong");
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
    }

    [Fact]
    public async Task Users_AreAddedListedUpdatedAndDeleted()
    {
        var client = terminals.Client();
        foreach (var (id, name) in new[] { ("h1", "Ayu"), ("h2", "Budi") })
            await client.PostAsJsonAsync(Users + "/add", new { net_address = new { address = "127.0.0.2:80" }, Username = Terminals.User, Terminals.Password, Name = name, userId = id });
        // The exact comparison needs the terminal to hold no other users when the test starts.
        // Both new users are listed with the User privilege.
        Assert.Equal("h1 Ayu User|h2 Budi User", await ListedUsers(client));

        // Only localUIRight is sent. The listing afterwards shows it makes h2 a Manager and keeps
        // the name.
        await client.PutAsJsonAsync(Users + "/update", new { Devices = Device, UserInfo = new { employeeNo = "h2", localUIRight = true } });
        Assert.Equal("h1 Ayu User|h2 Budi Manager", await ListedUsers(client));

        // Deleting h1 leaves h2 with the privilege it was given above.
        await client.PutAsJsonAsync(Users + "/delete", new { Devices = Device, UserInfoDelCond = new { EmployeeNoList = new[] { new { EmployeeNo = "h1" } } } });
        Assert.Equal("h2 Budi Manager", await ListedUsers(client));

        // Adding an employee number the terminal already holds ends in 500.
        var taken = await client.PostAsJsonAsync(Users + "/add", new { net_address = new { address = "127.0.0.2:80" }, Username = Terminals.User, Terminals.Password, Name = "X", userId = "h2" });
        Assert.Equal(HttpStatusCode.InternalServerError, taken.StatusCode);
    }

    [Fact]
    public async Task GetAll_ListsTheUsersBeyondTheFirstPage()
    {
        // Talks to the terminal directly with Basic credentials, so the users are written without
        // going through the API under test.
        using var terminal = new HttpClient { BaseAddress = new Uri("http://127.0.0.2") };
        terminal.DefaultRequestHeaders.Authorization = new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Terminals.User}:{Terminals.Password}")));
        // IDs run from p0 to p1000. The check below looks for the last of them, which a listing
        // that stopped after its first page would leave out.
        var ids = Enumerable.Range(0, 1001).Select(i => $"p{i}").ToArray();
        foreach (var id in ids)
            await terminal.PostAsJsonAsync("ISAPI/AccessControl/UserInfo/Record", new { UserInfo = new { employeeNo = id } });
        var listed = await ListedUsers(terminals.Client());
        // The cleanup runs before the assert, so a failed check still removes these users from the
        // terminal.
        await terminal.PutAsJsonAsync("ISAPI/AccessControl/UserInfo/Delete", new { UserInfoDelCond = new { EmployeeNoList = ids.Select(id => new { employeeNo = id }) } });
        // The leading | and trailing space match p1000 as a whole entry that is not first in the
        // list, not as part of a longer ID.
        Assert.Contains("|p1000 ", listed);
    }

    [Fact]
    public async Task GetLogs_AnswersTheEventsInTheTimeRange()
    {
        // The window spans one whole day at offset +07:00, and exactly one event must fall inside
        // it.
        var condition = new { searchID = "1", searchResultPosition = 0, maxResults = 10, major = 5, minor = 75, startTime = "2026-12-01T00:00:00+07:00", endTime = "2026-12-01T23:59:59+07:00" };
        var response = await terminals.Client().PostAsJsonAsync(Users + "/get-logs", new { Devices = Device, AcsEventCond = condition });
        var events = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("AcsEvent").GetProperty("InfoList");
        // The event time must come back as a string in the same +07:00 offset the condition used.
        Assert.Equal("2026-12-01T07:58:00+07:00", events.EnumerateArray().Single().GetProperty("time").GetString());
    }

    [Fact]
    public async Task WrongPassword_EndsInTheControllersErrorAnswer()
    {
        // The terminal refuses the wrong password. The API answers 500, and its body carries the
        // terminal's 401.
        var response = await terminals.Client().PostAsJsonAsync(Users + "/get-all", new { Ip = "127.0.0.2", Username = Terminals.User, Password = "wrong" });
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains("401", await response.Content.ReadAsStringAsync());
    }
}

[Collection("terminals")]
public class DahuaTests(Terminals terminals)
{
    private const string Users = "api/v1/dahua/users";
    /// <summary>
    /// A flat login, the shape that get-all, get-logs and delete take.
    /// </summary>
    private static readonly DahuaDevice Device = new() { Ip = "127.0.0.2", Username = Terminals.User, Password = Terminals.Password };
    /// <summary>
    /// The net_address value for the add and update routes.
    /// </summary>
    private static readonly object Login = new { address = "127.0.0.2:80" };

    /// <summary>
    /// Awaits the request and answers its body as text, because the Dahua routes answer in
    /// CRLF-ended key=value lines.
    /// </summary>
    private static async Task<string> Text(Task<HttpResponseMessage> response) =>
        await (await response).Content.ReadAsStringAsync();

    [Fact]
    public async Task Connect_AnswersDeviceTypeAndSerial()
    {
        var body = await terminals.Client().GetFromJsonAsync<JsonElement>($"api/v1/devices/dahua/connect?Ip=127.0.0.2&Username=admin&Password={Terminals.Password}");
        // The same serial as the Hikvision connect test, but a different product code.
        Assert.Equal("ACR-310 ACT2002026120001", $"{body.GetProperty("data").GetProperty("product_code")} {body.GetProperty("data").GetProperty("serial_number")}");
    }

    [Fact]
    public async Task Cards_AreAddedListedUpdatedAndRemovedByRecNo()
    {
        var client = terminals.Client();
        var added = await Text(client.PostAsJsonAsync(Users + "/add", new { net_address = Login, Username = Terminals.User, Terminals.Password, Name = "Ayu", userId = "7", DefaultPassword = "1234" }));
        // Takes the text after the first = and trims its line break. For an answer such as
        // "name=5\r\n" this gives "5".
        var recNo = added.Split('=')[1].Trim();
        var listed = await Text(client.PostAsJsonAsync(Users + "/get-all", Device));
        // The new record's RecNo line must be among the listed lines.
        Assert.Contains($"].RecNo={recNo}\r\n", listed);
        // Single needs exactly one CardNo line, so the terminal must hold only this one card at
        // this point.
        var cardNo = listed.Split("\r\n").Single(line => line.Contains(".CardNo="));

        // The record number goes in the pin query parameter, and only the name is sent.
        await client.PostAsJsonAsync($"{Users}/update?pin={recNo}", new { net_address = Login, Username = Terminals.User, Terminals.Password, Name = "Ayu S" });
        var updated = await Text(client.PostAsJsonAsync(Users + "/get-all", Device));
        Assert.Contains(".CardName=Ayu S\r\n", updated);
        // The rename must leave the card number line unchanged.
        Assert.Contains(cardNo + "\r\n", updated);

        // Delete takes the record number as Recno and answers OK followed by CRLF.
        Assert.Equal("OK\r\n", await Text(client.PostAsJsonAsync(Users + "/delete", new { Devices = Device, Recno = int.Parse(recNo) })));
        var gone = await client.PostAsJsonAsync($"{Users}/update?pin={recNo}", new { net_address = Login, Username = Terminals.User, Terminals.Password, Name = "X" });
        // Updating a deleted record number ends in 500.
        Assert.Equal(HttpStatusCode.InternalServerError, gone.StatusCode);
    }

    [Fact]
    public async Task GetLogs_AnswersTheRecordsFromStartTime()
    {
        // The logs are filtered by a start time given in Unix seconds.
        var from = DateTimeOffset.Parse("2026-12-02T00:00:00+07:00").ToUnixTimeSeconds();
        var records = await Text(terminals.Client().PostAsJsonAsync(Users + "/get-logs", new { Devices = Device, StartTime = from }));
        // One record matches. The answer begins with the count, then that record's number, 3.
        Assert.StartsWith("found=1\r\nrecords[0].RecNo=3\r\n", records);
    }

    [Fact]
    public void TokenDahua_AnswersANewTokenAndTheRecordCount()
    {
        var device = new DahuaDevice { Ip = "127.0.0.2", Username = Terminals.User, Password = Terminals.Password, Action = "startFind" };
        // Two logins in a row must answer different tokens, and the find started with startFind
        // reports 3 records.
        var (first, second) = (new Token().Dahua(device), new Token().Dahua(device));
        Assert.Equal(3, first.Count);
        Assert.NotEqual(first.Token, second.Token);
        device.Password = "wrong";
        // A refused login comes out of Token.Dahua as a thrown HttpRequestException.
        Assert.Throws<HttpRequestException>(() => new Token().Dahua(device));
    }
}
