// The host's part: loads the sample configuration and both scenario modules into the stand-in runtime.
using FendaVia.Influx.Module;
using FendaVia.Influx.Scenario;
using Lordetro.Em2s.Application.Authorization;

namespace ScenarioHost;

public static class ExampleHost
{
    /// <summary>Builds and starts the modules, grants every permission to the current user and seeds real-time data.</summary>
    public static async Task<WebApplication> BuildAsync(InfluxRuntime runtime, SampleConfiguration sample)
    {
        sample.AddTo(runtime.EntityStore);
        runtime.AddModule(new UserScenarioModule());
        runtime.AddModule(new MultiScenarioModule());
        var app = runtime.Build();
        app.Services.GetRequiredService<AuthorizationChecker>().GrantAll();
        await sample.SeedAsync(DateTime.UtcNow);
        return app;
    }
}
