using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Mvc.Testing;

namespace TALRANIA.Tests;

/// <summary>
/// 003_TALRANIA as its Program.cs joins it, on the tests' own terminals (test-terminals.json):
/// 5005 text IDs, 5006 and 5007 numeric IDs (5007 has no logs and no test writes to it), password 0;
/// GET /all-usb reads UsbFilePath.
/// </summary>
public sealed class Api : IDisposable
{
    public static readonly string UsbFilePath = Path.Combine(AppContext.BaseDirectory, "plu001.dat");
    private readonly WebApplicationFactory<Program> factory = new();

    [ModuleInitializer]
    internal static void UseTestTerminals()
    {
        Environment.SetEnvironmentVariable("FKATTEND_TERMINALS", Path.Combine(AppContext.BaseDirectory, "test-terminals.json"));
        Environment.SetEnvironmentVariable("UsbFilePath", UsbFilePath);
    }

    public HttpClient Terminal(int port, string password = "0")
    {
        var client = CreateClient();
        foreach (var (name, value) in new[] { ("IP", "127.0.0.1"), ("Port", $"{port}"), ("Machine-Number", "1"), ("Password", password) })
            client.DefaultRequestHeaders.Add("X-Dorrilix-" + name, value);
        return client;
    }

    public HttpClient CreateClient() => factory.CreateClient();

    public void Dispose() => factory.Dispose();
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<Api>;
