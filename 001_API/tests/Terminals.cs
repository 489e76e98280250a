using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;

namespace API.Tests;

/// <summary>
/// The HTTP terminal stand-in on 127.0.0.2:80 (the add and update routes keep only the host), started
/// before 001_API itself, which runs as its Program.cs joins it. FK terminals: 003_TALRANIA's test-terminals.json
/// (5005 text IDs, with a text-ID log; 5007 numeric IDs).
/// </summary>
public sealed class Terminals : IAsyncLifetime
{
    public const string User = "admin", Password = "admin123";
    private readonly WebApplication web = WebTerminal.Build(["--urls", "http://127.0.0.2:80"]);
    private readonly WebApplicationFactory<Program> api = new();

    [ModuleInitializer]
    internal static void UseTestTerminals() => Environment.SetEnvironmentVariable(
        "FKATTEND_TERMINALS", Path.Combine(AppContext.BaseDirectory, "test-terminals.json"));

    public HttpClient Client() => api.CreateClient();

    public Task InitializeAsync() => web.StartAsync();

    public async Task DisposeAsync()
    {
        api.Dispose();
        await web.StopAsync();
    }
}

[CollectionDefinition("terminals")]
public class TerminalsCollection : ICollectionFixture<Terminals>;
