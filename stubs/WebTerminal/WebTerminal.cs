// STAND-IN, not a terminal. The HTTP side of the Hikvision-style (ISAPI) and Dahua-style (CGI)
// terminals that 001_API reaches, written from 001_API's callers alone. It answers Basic
// authentication for the user and password of webterminal.json (beside the program), which also
// holds the model, serial number, device type and seeded access events; ISAPI users and CGI card
// records live in memory. Start: dotnet run --project stubs/WebTerminal -- --urls http://127.0.0.2:80
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

/// <summary>
/// Builds a small web app that answers XML and JSON routes under /ISAPI and key=value line routes
/// under /cgi-bin, using settings read once from webterminal.json beside the program. A middleware
/// answers 401 to every request whose Authorization header differs from the Basic value built from
/// the configured user and password. Other requests run under a one-slot semaphore, so handlers
/// that change the shared user list, card dictionary and counters run one at a time. Users, cards
/// and tokens live only in memory, while access events come from the settings file and are never
/// added to. Searches page through results with Page, and CGI answers end each line with CRLF.
/// </summary>
public static class WebTerminal
{
    private static readonly XNamespace Isapi = "http://www.isapi.org/ver20/XMLSchema";

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "webterminal.json")))!;
        string Setting(string key) => (string)settings[key]!;
        var events = settings["events"]!.AsArray().Select(e => e!).ToList();
        var users = new List<JsonNode>();
        var cards = new SortedDictionary<int, Dictionary<string, string>>();
        int lastRecNo = 0, lastToken = 0;
        var gate = new SemaphoreSlim(1, 1);
        var login = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Setting("user") + ":" + Setting("password")));

        app.Use(async (ctx, next) =>
        {
            if (ctx.Request.Headers.Authorization != login)
            {
                ctx.Response.StatusCode = 401;
                ctx.Response.Headers.WWWAuthenticate = "Basic realm=\"terminal\"";
                return;
            }
            await gate.WaitAsync();
            try { await next(); } finally { gate.Release(); }
        });

        app.MapGet("/ISAPI/System/deviceInfo", () => Results.Text(new XElement(Isapi + "DeviceInfo",
            new XElement(Isapi + "model", Setting("model")),
            new XElement(Isapi + "serialNumber", Setting("serialNumber"))).ToString(), "application/xml"));

        app.MapPost("/ISAPI/AccessControl/UserInfo/Search", (JsonObject body) =>
            Page(body["UserInfoSearchCond"], users, "UserInfoSearch", "UserInfo"));

        app.MapPost("/ISAPI/AccessControl/UserInfo/Record", (JsonObject body) =>
        {
            var user = body["UserInfo"]!;
            var no = (string?)user["employeeNo"];
            if (string.IsNullOrEmpty(no)) return Status(400, "badParameters");
            if (users.Exists(u => (string?)u["employeeNo"] == no)) return Status(400, "employeeNoAlreadyExist");
            users.Add(user.DeepClone());
            return Status();
        });

        app.MapPut("/ISAPI/AccessControl/UserInfo/Modify", (JsonObject body) =>
        {
            var sent = body["UserInfo"]!.AsObject();
            var user = users.Find(u => (string?)u["employeeNo"] == (string?)sent["employeeNo"]);
            if (user == null) return Status(404, "employeeNoNotExist");
            foreach (var (key, value) in sent) user[key] = value?.DeepClone();
            return Status();
        });

        app.MapPut("/ISAPI/AccessControl/UserInfo/Delete", (JsonObject body) =>
        {
            foreach (var item in body["UserInfoDelCond"]!["EmployeeNoList"]!.AsArray())
                users.RemoveAll(u => (string?)u["employeeNo"] == (string?)item!["employeeNo"]);
            return Status();
        });

        app.MapPost("/ISAPI/AccessControl/AcsEvent", (JsonObject body) =>
        {
            var cond = body["AcsEventCond"];
            DateTimeOffset? Time(JsonNode? node) => node == null ? null : DateTimeOffset.Parse((string)node!);
            DateTimeOffset? from = Time(cond?["startTime"]), to = Time(cond?["endTime"]);
            int major = (int?)cond?["major"] ?? 0, minor = (int?)cond?["minor"] ?? 0;
            return Page(cond, events.FindAll(e => !(Time(e["time"]) < from) && !(Time(e["time"]) > to)
                && (major == 0 || (int)e["major"]! == major) && (minor == 0 || (int)e["minor"]! == minor)), "AcsEvent", "InfoList");
        });

        app.MapGet("/cgi-bin/magicBox.cgi", (string action) => action switch
        {
            "getDeviceType" => Lines(["type=" + Setting("deviceType")]),
            "getSerialNo" => Lines(["sn=" + Setting("serialNumber")]),
            _ => Error()
        });

        app.MapGet("/cgi-bin/recordFinder.cgi", (string name, long? startTime) => name switch
        {
            "AccessControlCard" => Records(cards.Values),
            "AccessControlCardRec" => Records(events.Select((e, i) => new Dictionary<string, string>
            {
                ["RecNo"] = $"{i + 1}",
                ["CreateTime"] = $"{DateTimeOffset.Parse((string)e["time"]!).ToUnixTimeSeconds()}",
                ["UserID"] = (string)e["employeeNo"]!,
                ["CardName"] = (string)e["name"]!,
                ["CardNo"] = (string)e["cardNo"]!
            }).Where(r => long.Parse(r["CreateTime"]) >= (startTime ?? 0))),
            _ => Error()
        });

        app.MapGet("/cgi-bin/recordUpdater.cgi", (HttpRequest req, string action) =>
        {
            var fields = req.Query.Where(q => q.Key is not ("action" or "name" or "RecNo"));
            if (action == "insert")
            {
                cards[++lastRecNo] = fields.ToDictionary(q => q.Key, q => q.Value.ToString());
                cards[lastRecNo]["RecNo"] = $"{lastRecNo}";
                return Lines([$"RecNo={lastRecNo}"]);
            }
            if (!int.TryParse(req.Query["RecNo"], out var recNo) || !cards.TryGetValue(recNo, out var card)) return Error();
            if (action == "remove") cards.Remove(recNo);
            else if (action == "update") foreach (var (key, value) in fields) card[key] = value.ToString();
            else return Error();
            return Lines(["OK"]);
        });

        app.MapGet("/cgi-bin/log.cgi", (string action) =>
            action == "startFind" ? Lines([$"token={++lastToken}", $"count={events.Count}"]) : Error());

        return app;
    }

    private static JsonObject Page(JsonNode? cond, List<JsonNode> all, string root, string list)
    {
        int from = (int?)cond?["searchResultPosition"] ?? 0, max = (int?)cond?["maxResults"] ?? 0;
        var page = all.Skip(from).Take(max > 0 ? max : all.Count).Select(n => n.DeepClone()).ToArray();
        return new JsonObject
        {
            [root] = new JsonObject
            {
                ["searchID"] = cond?["searchID"]?.DeepClone(),
                ["responseStatusStrg"] = from + page.Length < all.Count ? "MORE" : "OK",
                ["numOfMatches"] = page.Length,
                ["totalMatches"] = all.Count,
                [list] = new JsonArray(page)
            }
        };
    }

    private static IResult Status(int code = 200, string subStatus = "ok") => Results.Json(new
    {
        statusCode = code == 200 ? 1 : 6,
        statusString = code == 200 ? "OK" : "Invalid Content",
        subStatusCode = subStatus
    }, statusCode: code);

    private static IResult Records(IEnumerable<IDictionary<string, string>> records)
    {
        var list = records.ToList();
        return Lines(list.SelectMany((r, i) => r.Select(f => $"records[{i}].{f.Key}={f.Value}")).Prepend($"found={list.Count}"));
    }

    private static IResult Lines(IEnumerable<string> lines, int status = 200) =>
        Results.Text(string.Concat(lines.Select(line => line + "\r\n")), "text/plain", statusCode: status);

    private static IResult Error() => Lines(["Error"], 400);
}
