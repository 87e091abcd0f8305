/*
 * Runs the example host in process on an ASP.NET Core test server with a fresh SQLite file and a
 * data directory beside it. Tests get the runtime, the sample configuration, an HTTP client and
 * service lookup. StartAsync builds and starts the app. DisposeAsync stops it, clears SQLite
 * pools, and deletes the file and directory unless they were kept for a restart test. Parallel
 * test runs are turned off for the whole assembly.
 */
using FendaVia.Influx.Module;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using ScenarioHost;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FendaVia.Influx.Scenario.Tests.Support;

/// <summary>The example host (same runtime, modules, sample configuration and controllers) on a test server with its own database file.</summary>
public sealed class SampleHost : IAsyncDisposable
{
    private readonly string databasePath;
    private readonly bool keepDatabase;

    private SampleHost(string databasePath, bool keepDatabase, InfluxRuntime runtime, WebApplication app, SampleConfiguration sample)
    {
        this.databasePath = databasePath;
        this.keepDatabase = keepDatabase;
        Runtime = runtime;
        App = app;
        Sample = sample;
        Client = app.GetTestClient();
    }

    public InfluxRuntime Runtime { get; }
    public WebApplication App { get; }
    public SampleConfiguration Sample { get; }
    public HttpClient Client { get; }

    /// <param name="configure">Called before the modules load, to add to the runtime's entity store or change the sample.</param>
    public static async Task<SampleHost> StartAsync(string? databasePath = null, Action<InfluxRuntime, SampleConfiguration>? configure = null, bool keepDatabase = false)
    {
        // Each host gets its own file unless a path is passed in to reopen an earlier database.
        databasePath ??= Path.Combine(Path.GetTempPath(), $"scenario-tests-{Guid.NewGuid():N}.sqlite");
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Configuration["Influx:DatabasePath"] = databasePath;
        builder.Configuration["Influx:CurrentUser"] = "operator";
        // The data directory is the database path without its extension; DisposeAsync deletes it
        // on the same basis.
        builder.Configuration["Influx:DataDirectory"] = Path.ChangeExtension(databasePath, null);
        var runtime = new InfluxRuntime(builder);
        var sample = new SampleConfiguration();
        configure?.Invoke(runtime, sample);
        var app = await ExampleHost.BuildAsync(runtime, sample);
        await app.StartAsync();
        return new SampleHost(databasePath, keepDatabase, runtime, app, sample);
    }

    public T Get<T>() where T : notnull => App.Services.GetRequiredService<T>();

    /// <summary>Polls until the condition holds (the scenario worker runs queued tasks in the background).</summary>
    public static async Task WaitUntilAsync(Func<Task<bool>> condition, int seconds = 20)
    {
        // The condition is checked first and then polled every 100 ms. A TimeoutException comes
        // only once the deadline has passed and the condition still fails.
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!await condition())
        {
            if (DateTime.UtcNow > end)
            {
                throw new TimeoutException("The condition did not hold in time.");
            }

            await Task.Delay(100);
        }
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
        // Pooled SQLite connections can keep the file open, so the pools are cleared before the
        // file is deleted.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        if (!keepDatabase)
        {
            File.Delete(databasePath);
            if (Directory.Exists(Path.ChangeExtension(databasePath, null)))
            {
                Directory.Delete(Path.ChangeExtension(databasePath, null), recursive: true);
            }
        }
    }
}
